/*
 * Wraps a Hashtable of request header names and values.
 */
using System.Collections;

public class URLRequestHeader
{
    public URLRequestHeader()
    {
    }

    public string this[string key]
    {
        set { __headers[key] = value; }
        // Reading a missing name calls ToString on null and throws.
        get { return __headers[key].ToString(); }
    }

    public Hashtable headers
    {
        get { return __headers; }
    }

    private Hashtable __headers = new Hashtable();
}
