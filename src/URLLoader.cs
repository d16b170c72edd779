/*
 * Sends URLRequest objects over HTTP in two ways. A load without async runs __Handler, which
 * blocks on HttpWebRequest and reports through the complete or ioerror listeners added with
 * addEventListener. With async, a coroutine on the MonoBehaviour given to setMonoBehaviour queues
 * the request in HttpRequestManager, takes the next one and starts __AsyncHandler, whose begin/end
 * callbacks pass the URLResponse to HttpMessageManager. HttpRequestManager is locked after a
 * request starts and unlocked when its response or error arrives. Both paths share one
 * CookieContainer, and setMonoBehaviour must be called before any async load.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections;
using System.Text;
using System.Net;
using System.Threading;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using BrimeviaLib;

public class URLLoader
{
    private MonoBehaviour __unity;
    /// <summary>
    /// Shared by every HttpWebRequest this loader makes, so cookies set by one response are sent
    /// with later requests.
    /// </summary>
    private CookieContainer __cookie;
    private onURLResponse __completeHandler;
    private onURLResponse __ioerrorHandler;

    /// <summary>
    /// Compared with HttpRequestManager.Size() in _DoAsync; starts at 1.
    /// </summary>
    private int m_iMaxNumConcurrentRequests;
    /// <summary>
    /// Empty until a WWW response carries Set-Cookie; after that it is attached to the headers of
    /// WWW requests.
    /// </summary>
    private string testcookie = string.Empty;

    public URLLoader()
    {
        __cookie = new CookieContainer();
        m_iMaxNumConcurrentRequests = 1;
    }

    ~URLLoader()
    {
    }

    public void setMaxNumConcurrentRequests(int iMax)
    {
        m_iMaxNumConcurrentRequests = iMax;
    }

    public void setMonoBehaviour(MonoBehaviour unity)
    {
        __unity = unity;
    }

    public void addEventListener(string type, onURLResponse callback)
    {
        // Types match in any case and unknown types are ignored; callbacks are combined, so each
        // one added is called in turn.
        switch (type.ToLower())
        {
            case "complete": __completeHandler += callback; break;
            case "ioerror": __ioerrorHandler += callback; break;
        }
    }

    public void load(URLRequest request)
    {
        load(request, false);
    }

    public void load(URLRequest request, bool async)
    {
        if (request == null)
        {
            throw new ArgumentNullException("The parameter of Request could not be null.");
        }

        // request.timeout is taken in seconds and rewritten in place as milliseconds for
        // HttpWebRequest, e.g. 30 becomes 30000.
        request.timeout = request.timeout * 1000;
        if (async)
            AsyncConnection(request);
        else
            Connection(request);
    }

    private void Connection(URLRequest request)
    {
        __Handler(request);
    }

    private void AsyncConnection(URLRequest request)
    {
        __unity.StartCoroutine(_DoAsync(request));
    }

    private void __Handler_WebPlayer(URLRequest request)
    {
        WWWForm form = new WWWForm();
        for (int i = 0; i < request.data.Count; ++i)
        {
            string strKey = request.data.GetKey(i);
            string strVal = request.data.Get(i);
            form.AddField(request.data.GetKey(i), request.data.Get(i));
        }

        Hashtable headers = form.headers;
        if (testcookie != String.Empty) headers.Add("GARRELIN_COOKIE", testcookie);
        foreach (DictionaryEntry kv in request.header.headers)
        {
            headers.Add(kv.Key.ToString(), kv.Value.ToString());
        }
        __unity.StartCoroutine(_DoRequest(request, form.data, headers));
    }

    private IEnumerator _DoRequest(URLRequest request, byte[] data, Hashtable headers)
    {
        WWW http = new WWW(request.url, data, headers);
        yield return http;
        // The response and request are linked both ways before the body arrives, so either can be
        // used to reach the other.
        URLResponse urlResponse = new URLResponse();
        urlResponse.request = request;
        request.response = urlResponse;
        if (http.isDone)
        {
            // Captured only once. The Set-Cookie value from the first response that carries one is
            // kept for later WWW requests, narrowed to the expected cookie when it is present.
            if (testcookie == string.Empty && http.responseHeaders.ContainsKey("SET-COOKIE"))
            {
                testcookie = http.responseHeaders["SET-COOKIE"];
                char[] splitter = {';'};
                string[] cookies = http.responseHeaders["SET-COOKIE"].Split(splitter);
                foreach (string s in cookies)
                {
                    if (string.IsNullOrEmpty(s))
                        continue;
                    if (s.Length >= 8 && s.Substring(0, 8).ToLower().Equals("garrelin"))
                    {
                        testcookie = s;
                        // When the expected cookie is found, the response body is also handed to
                        // HttpHandler as the key exchange response.
                        HttpHandler.instance.setKeyExchangeResponse(http.text.ToString());
                        break;
                    }
                }
            }
            
            urlResponse.setBody(http.text);
            HttpMessageManager.AddMessage(urlResponse);
        }
    }

    /// <summary>
    /// Size and lock are checked once: when the limit is reached or the manager is locked, the
    /// coroutine waits a single frame and then carries on whatever the state.
    /// </summary>
    private IEnumerator _DoAsync(URLRequest request)
    {
        int iSize = HttpRequestManager.Size();

        if (m_iMaxNumConcurrentRequests <= iSize || HttpRequestManager.instance.IsLocked())
        {
            yield return null;
        }

        // The request is queued before one is fetched, so the request started is whichever
        // FetchRequest returns, which need not be the one just added.
        HttpRequestManager.AddRequest(request);

        // 拿出下一条request做请求
        URLRequest req = HttpRequestManager.FetchRequest();
        if (req != null) __AsyncHandler(req);

        // 上锁
        HttpRequestManager.instance.Lock();
        yield break;
    }

    /// <summary>
    /// Accepts a server certificate only when the SSL policy check reports no errors.
    /// </summary>
    public static bool RemoteCertificateValidationCallback(
        System.Object sender,
        X509Certificate certificate,
        X509Chain chain,
        SslPolicyErrors sslPolicyErrors)
    {
        return sslPolicyErrors == SslPolicyErrors.None;
    }

    private void __Handler(URLRequest request)
    {
        // ServicePointManager is process-wide, so this callback applies to every later
        // HttpWebRequest, not only to this loader.
        ServicePointManager.ServerCertificateValidationCallback =
            new RemoteCertificateValidationCallback(RemoteCertificateValidationCallback);

        HttpWebRequest www = (HttpWebRequest)HttpWebRequest.Create(request.url);
        foreach (DictionaryEntry kv in request.header.headers)
        {
            Debug.Log("aa item: " + kv.Key.ToString());
            www.Headers.Set(kv.Key.ToString(), kv.Value.ToString());
        }
        www.Timeout = request.timeout;
        www.ReadWriteTimeout = request.timeout;
        www.CookieContainer = __cookie;
        www.ServicePoint.UseNagleAlgorithm = false;
        www.ServicePoint.ConnectionLimit = 65536;
        // With write buffering off, ContentLength must be set before the body is written, which
        // the POST branch does.
        www.AllowWriteStreamBuffering = false;

        URLResponse urlResponse = new URLResponse();
        urlResponse.request = request;
        request.response = urlResponse;

        HttpWebResponse resp = null;
        try
        {
            // Only a POST writes a body; other requests keep HttpWebRequest's default method.
            if (request.isPost())
            {
                www.Method = request.method;
                www.ContentType = "application/x-www-form-urlencoded";

                // The body is request.data's string form encoded as UTF-8, so ContentLength counts
                // bytes, not characters.
                byte[] writeBuffer = Encoding.UTF8.GetBytes(request.data.ToString());
                www.ContentLength = writeBuffer.Length;

                Stream newStream = www.GetRequestStream();
                newStream.Write(writeBuffer, 0, writeBuffer.Length);
            }

            resp = (HttpWebResponse)www.GetResponse();

            StreamReader sr = new StreamReader(resp.GetResponseStream());
            urlResponse.setBody(sr.ReadToEnd());
            sr.Close();

            __completeHandler(urlResponse);
        }
        catch (Exception ex) when (ex is WebException || ex.InnerException is WebException)
        {
            // This runtime may hand the WebException on wrapped in an AggregateException.
            WebException e = ex as WebException ?? (WebException)ex.InnerException;
            // Response is null when no HTTP reply arrived, as on a timeout or a failed connection,
            // and the body becomes the exception message; otherwise it is the status code and
            // name, e.g. "404 NotFound".
            HttpWebResponse resp2 = (HttpWebResponse)e.Response;
            if (resp2 == null)
            {
                urlResponse.setBody(e.Message);
            }
            else
            {
                urlResponse.setBody(((int)resp2.StatusCode).ToString() + " " + resp2.StatusCode.ToString());
            }
            // Only a WebException, wrapped or not, is routed to ioerror. Other exceptions reach the caller.
            __ioerrorHandler(urlResponse);
        }
        finally
        {
            // resp is set only when GetResponse returned, so a failed request has nothing to close
            // here.
            if (resp != null)
                resp.Close();
        }
    }

    private void DoError(object state)
    {
    }

    /// <summary>
    /// Carries one async request's data between the begin/end callbacks through
    /// IAsyncResult.AsyncState; __AsyncHandler fills bufferWrite, request, urlResponse, context and
    /// asyncCallback, and the callbacks set error.
    /// </summary>
    internal class RequestState
    {
        public RequestState()
        {
            function = null;
            byRef = false;
            encryptMode = 0;
            bufferWrite = null;
            request = null;
            response = null;
            urlResponse = null;
            context = null;
            asyncCallback = null;
            syncCallback = null;
            error = null;
        }
        // This class stores the State of the request. 

        public string function;
        public bool byRef;
        public byte encryptMode;
        public byte[] bufferWrite;
        public HttpWebRequest request;
        public HttpWebResponse response;
        public URLResponse urlResponse;
        public SynchronizationContext context;
        public SendOrPostCallback asyncCallback;
        public Delegate syncCallback;
        public Exception error;
    }

    /// <summary>
    /// Runs when the request stream is ready: writes the buffered body, closes the stream, then
    /// starts BeginGetResponse with the same state. On failure the exception message becomes the
    /// body, the response is still queued in HttpMessageManager and the manager is unlocked, so the
    /// next request can start.
    /// </summary>
    private void GetRequestStreamCallback(IAsyncResult asyncResult)
    {
        RequestState req = (RequestState)asyncResult.AsyncState;
        try
        {
            // Get the result
            Stream postStream = req.request.EndGetRequestStream(asyncResult);

            // Write the bytes
            postStream.Write(req.bufferWrite, 0, req.bufferWrite.Length);
            // Done here 
            postStream.Close();

            req.request.BeginGetResponse(new AsyncCallback(GetResponseCallback), req);
        }
        catch (Exception e)
        {
            req.error = e;
            req.urlResponse.setBody(e.Message);
            HttpMessageManager.AddMessage(req.urlResponse);
            HttpRequestManager.instance.UnLock();
            // Without a captured context, the error is not posted to DoError.
            if (req.context != null)
                req.context.Post(DoError, req);
        }
    }

    /// <summary>
    /// EndGetResponse also throws for error status codes, so those arrive in the catch with the
    /// exception message as the body, and the manager is still unlocked.
    /// </summary>
    private void GetResponseCallback(IAsyncResult asyncResult)
    {
        RequestState req = (RequestState)asyncResult.AsyncState;

        try
        {
            HttpWebResponse resp = (HttpWebResponse)req.request.EndGetResponse(asyncResult);
            StreamReader sr = new StreamReader(resp.GetResponseStream());
            req.urlResponse.setBody(sr.ReadToEnd());
            sr.Close();
            resp.Close();
            HttpMessageManager.AddMessage(req.urlResponse);
            // The manager is unlocked after the body read, which lets the next
            // queued request start.
            HttpRequestManager.instance.UnLock();
        }
        catch (Exception e)
        {
            req.error = e;
            req.urlResponse.setBody(e.Message);
            HttpMessageManager.AddMessage(req.urlResponse);
            HttpRequestManager.instance.UnLock();

            if (req.context != null)
                req.context.Post(DoError, req);
        }
    }

    /// <summary>
    /// Reads the body from req.response and queues the response. On failure it records the error
    /// and posts to DoError but does not unlock the request manager.
    /// </summary>
    private void AsyncHandlerCompleteCallback(object state)
    {
        RequestState req = state as RequestState;
        try
        {
            StreamReader sr = new StreamReader(req.response.GetResponseStream());
            req.urlResponse.setBody(sr.ReadToEnd());
            sr.Close();
            req.response.Close();
            HttpMessageManager.AddMessage(req.urlResponse);
        }
        catch (Exception e)
        {
            req.error = e;
            if (req.context != null)
                req.context.Post(DoError, req);
        }
    }

    /// <summary>
    /// Sends request.data as a UTF-8 body through WWW, with the captured cookie in a Cookie header.
    /// Only a finished download queues the response and unlocks the manager.
    /// </summary>
    private IEnumerator __AsyncHandler_WebPlayer(URLRequest request)
    {
        Hashtable headers = new Hashtable();
        if (testcookie != String.Empty) headers["Cookie"] = testcookie;
        foreach (DictionaryEntry item in request.header.headers)
        {
            headers.Add(item.Key.ToString(), item.Value.ToString());
        }
        byte[] bytes = Encoding.UTF8.GetBytes(request.data.ToString());
        WWW http = new WWW(request.url, bytes, headers);
        URLResponse urlResponse = new URLResponse();
        urlResponse.request = request;
        request.response = urlResponse;

        yield return http;

        if (http.isDone)
        {
            urlResponse.setBody(http.text);
            // Write message data to response.
            HttpMessageManager.AddMessage(urlResponse);
            // Write done, mean request is ending.
            // Unlock this httprequestmanager object.
            HttpRequestManager.instance.UnLock();
        }
    }

    /// <summary>
    /// Builds and starts the async HttpWebRequest used by _DoAsync. The method is always POST
    /// whatever request.method holds, and the body is encoded before the state object is built so
    /// its length can be set first.
    /// </summary>
    private void __AsyncHandler(URLRequest request)
    {
        HttpWebRequest www = (HttpWebRequest)HttpWebRequest.Create(request.url);
        foreach (DictionaryEntry kv in request.header.headers)
        {
            www.Headers.Set(kv.Key.ToString(), kv.Value.ToString());
        }
        www.Timeout = request.timeout;
        www.ReadWriteTimeout = request.timeout;
        www.CookieContainer = __cookie;
        www.ServicePoint.UseNagleAlgorithm = false;
        www.ServicePoint.ConnectionLimit = 65536;
        www.AllowWriteStreamBuffering = false;

        byte[] writeBuffer = Encoding.UTF8.GetBytes(request.data.ToString());
        www.ContentLength = writeBuffer.Length;

        RequestState myState = new RequestState();
        myState.bufferWrite = writeBuffer;

        URLResponse urlResponse = new URLResponse();
        urlResponse.request = request;
        request.response = urlResponse;

        www.Method = "POST";
        www.ContentType = "application/x-www-form-urlencoded";
        www.Accept = "*.*";
        // This overrides the false set above, so the body is buffered for this request.
        www.AllowWriteStreamBuffering = true;
        www.SendChunked = false;
        // Keep-alive is off, so each request opens its own connection.
        www.KeepAlive = false;

        // Put the request into the state object so it can be passed around 
        myState.request = www;
        myState.urlResponse = urlResponse;

        // Taken on the calling thread, so errors posted to DoError run in that thread's context;
        // it is null when the caller has none.
        myState.context = SynchronizationContext.Current;
        myState.asyncCallback = new SendOrPostCallback(AsyncHandlerCompleteCallback);
        www.BeginGetRequestStream(new AsyncCallback(GetRequestStreamCallback), myState);

    }

    /// <summary>
    /// Signature shared by the complete and ioerror listeners.
    /// </summary>
    public delegate void onURLResponse(URLResponse callback);
}
