// Stand-in for UnityEngine's WWW, WWWForm and Caching: real HTTP (GET, or POST when data is given,
// with the given headers), and "file://" urls read from disk. A request finishes at the start of
// the frame after it was made (the frame waits for it), so a run repeats exactly. Textures are
// blank placeholders; an asset bundle's main asset is the downloaded file as a TextAsset.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW : IDisposable
	{
		static readonly HttpClient s_Client = new HttpClient(new HttpClientHandler { UseCookies = false }) { Timeout = TimeSpan.FromSeconds(20) };
		static readonly List<WWW> s_Pending = new List<WWW>();

		sealed class Reply
		{
			public byte[] bytes;
			public string error;
			public Dictionary<string, string> headers = new Dictionary<string, string>();
		}

		readonly string m_Url;
		readonly CancellationTokenSource m_Cancel = new CancellationTokenSource();
		Task<Reply> m_Task;
		Reply m_Reply;
		int m_CacheVersion = -1;

		public WWW(string url) : this(url, null, null) { }

		public WWW(string url, byte[] postData, Hashtable headers)
		{
			m_Url = url;
			m_Task = url.StartsWith("file://", StringComparison.OrdinalIgnoreCase)
				? Task.FromResult(ReadFile(url.Substring(7)))
				: Send(url, postData, headers, m_Cancel.Token);
			s_Pending.Add(this);
		}

		/// <summary>Downloads like new WWW(url); once it succeeds, Caching counts that version as cached.</summary>
		public static WWW LoadFromCacheOrDownload(string url, int version)
		{
			WWW www = new WWW(url);
			// Unlike Unity, a version that is already cached is not read from the cache: each call
			// sends the request again, and the version is recorded only once Poll sees the request
			// succeed.
			www.m_CacheVersion = version;
			return www;
		}

		public string url { get { return m_Url; } }

		public bool isDone { get { return m_Reply != null; } }

		/// <summary>
		/// This is only 0 before Poll has finished the request and 1 after it; Unity reports the
		/// fraction downloaded so far.
		/// </summary>
		public float progress { get { return isDone ? 1f : 0f; } }

		public string error { get { return m_Reply == null ? null : m_Reply.error; } }

		public byte[] bytes { get { return m_Reply == null || m_Reply.bytes == null ? new byte[0] : m_Reply.bytes; } }

		public string text { get { return TextAsset.Decode(bytes); } }

		/// <summary>Header names in upper case, with STATUS holding the status line.</summary>
		public Dictionary<string, string> responseHeaders
		{
			get { return m_Reply == null ? new Dictionary<string, string>() : m_Reply.headers; }
		}

		public Texture2D texture { get { return (Texture2D)Resources.Placeholder(typeof(Texture2D), Path.GetFileNameWithoutExtension(m_Url)); } }

		public AssetBundle assetBundle
		{
			get
			{
				if (m_Reply == null || m_Reply.error != null) return null;
				return new AssetBundle(new TextAsset(Path.GetFileNameWithoutExtension(m_Url.Split('?')[0]), bytes));
			}
		}

		public void Dispose()
		{
			if (m_Reply == null) m_Cancel.Cancel();
			s_Pending.Remove(this);
		}

		static Reply ReadFile(string path)
		{
			Reply reply = new Reply();
			try { reply.bytes = File.ReadAllBytes(Uri.UnescapeDataString(path)); }
			catch (Exception e) { reply.error = "Couldn't open file " + path + ": " + e.Message; }
			return reply;
		}

		static async Task<Reply> Send(string url, byte[] postData, Hashtable headers, CancellationToken cancel)
		{
			Reply reply = new Reply();
			try
			{
				HttpRequestMessage request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
				if (postData != null)
				{
					request.Content = new ByteArrayContent(postData);
					request.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
				}
				if (headers != null)
					foreach (DictionaryEntry h in headers)
					{
						string name = h.Key.ToString(), value = h.Value == null ? "" : h.Value.ToString();
						if (request.Content != null && name.StartsWith("Content-", StringComparison.OrdinalIgnoreCase))
						{
							request.Content.Headers.Remove(name);
							request.Content.Headers.TryAddWithoutValidation(name, value);
						}
						else request.Headers.TryAddWithoutValidation(name, value);
					}
				using (HttpResponseMessage response = await s_Client.SendAsync(request, cancel).ConfigureAwait(false))
				{
					reply.bytes = await response.Content.ReadAsByteArrayAsync(cancel).ConfigureAwait(false);
					reply.headers["STATUS"] = "HTTP/" + response.Version + " " + (int)response.StatusCode + " " + response.ReasonPhrase;
					foreach (KeyValuePair<string, IEnumerable<string>> h in response.Headers) reply.headers[h.Key.ToUpperInvariant()] = Last(h.Value);
					foreach (KeyValuePair<string, IEnumerable<string>> h in response.Content.Headers) reply.headers[h.Key.ToUpperInvariant()] = Last(h.Value);
					if (!response.IsSuccessStatusCode) reply.error = (int)response.StatusCode + " " + response.ReasonPhrase;
				}
			}
			catch (TaskCanceledException) { reply.error = cancel.IsCancellationRequested ? "Aborted" : "Request timeout"; }
			catch (Exception e) { reply.error = e.InnerException != null ? e.InnerException.Message : e.Message; }
			return reply;
		}

		static string Last(IEnumerable<string> values)
		{
			string last = "";
			foreach (string v in values) last = v;
			return last;
		}

		/// <summary>Called at the start of each frame: every pending request is waited for and finished.</summary>
		internal static void Poll()
		{
			foreach (WWW www in s_Pending.ToArray())
			{
				www.m_Reply = www.m_Task.GetAwaiter().GetResult();
				if (www.m_CacheVersion >= 0 && www.m_Reply.error == null) Caching.s_Cached.Add(www.m_Url + "#" + www.m_CacheVersion);
			}
			s_Pending.Clear();
		}

		internal static void Reset()
		{
			foreach (WWW www in s_Pending.ToArray()) www.Dispose();
			Caching.s_Cached.Clear();
		}
	}

	public sealed class WWWForm
	{
		sealed class Field
		{
			public string name, fileName, mimeType;
			public byte[] data;
		}

		readonly List<Field> m_Fields = new List<Field>();
		readonly string m_Boundary = Guid.NewGuid().ToString("N");
		bool m_Multipart;

		public void AddField(string fieldName, string value)
		{
			m_Fields.Add(new Field { name = fieldName, data = Encoding.UTF8.GetBytes(value ?? ""), mimeType = "text/plain; charset=\"utf-8\"" });
		}

		public void AddBinaryData(string fieldName, byte[] contents, string fileName = null, string mimeType = null)
		{
			m_Multipart = true;
			m_Fields.Add(new Field { name = fieldName, data = contents, fileName = fileName ?? fieldName + ".dat", mimeType = mimeType ?? "application/octet-stream" });
		}

		public Hashtable headers
		{
			get
			{
				Hashtable h = new Hashtable();
				h["Content-Type"] = m_Multipart ? "multipart/form-data; boundary=\"" + m_Boundary + "\"" : "application/x-www-form-urlencoded";
				return h;
			}
		}

		public byte[] data
		{
			get
			{
				MemoryStream body = new MemoryStream();
				for (int i = 0; i < m_Fields.Count; i++)
				{
					Field f = m_Fields[i];
					if (m_Multipart)
					{
						string head = "--" + m_Boundary + "\r\nContent-Type: " + f.mimeType + "\r\nContent-disposition: form-data; name=\"" + f.name + "\""
							+ (f.fileName != null ? "; filename=\"" + f.fileName + "\"" : "") + "\r\n\r\n";
						Write(body, head);
						body.Write(f.data, 0, f.data.Length);
						Write(body, "\r\n");
					}
					else
						Write(body, (i > 0 ? "&" : "") + Uri.EscapeDataString(f.name) + "=" + Uri.EscapeDataString(Encoding.UTF8.GetString(f.data)));
				}
				if (m_Multipart) Write(body, "--" + m_Boundary + "--\r\n");
				return body.ToArray();
			}
		}

		static void Write(MemoryStream s, string text)
		{
			byte[] b = Encoding.UTF8.GetBytes(text);
			s.Write(b, 0, b.Length);
		}
	}

	public sealed class Caching
	{
		/// <summary>
		/// This set lives in memory only, so it starts empty each run and Reset empties it, unlike
		/// Unity's cache, which is kept on disk between sessions; Poll adds each key as the url,
		/// "#" and the version.
		/// </summary>
		internal static readonly HashSet<string> s_Cached = new HashSet<string>();

		public static bool IsVersionCached(string url, int version) { return s_Cached.Contains(url + "#" + version); }
	}
}
