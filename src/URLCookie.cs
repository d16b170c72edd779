/*
 * Keeps cookies taken from a response's Set-Cookie header and sends them back as one Cookie
 * request header. save splits the header value into lines, parses each line with _parse, and
 * stores each result that has both a name and a value in __cookies under its name, so a later
 * cookie with the same name replaces the earlier one. appendToHeader then joins every stored pair
 * into the request header, so save has to run first for anything to be sent.
 */
using System;
using System.Collections;
using System.Collections.Generic;

public class URLCookie
{
    private const string __COOKIE_REQUEST_META_KEY = "COOKIE";
    private const string __COOKIE_RESPONSE_META_KEY = "SET-COOKIE";

    public URLCookie()
    {

    }

    public void save(Dictionary<string, string> ResponseHeader)
    {
        if (ResponseHeader.ContainsKey(__COOKIE_RESPONSE_META_KEY))
        {
            // Several cookies may arrive in one value, one per line; "\r\n" is listed before "\n"
            // so that "a=1\r\nb=2" splits into "a=1" and "b=2" with no stray carriage return.
            string[] cookies = ResponseHeader[__COOKIE_RESPONSE_META_KEY].Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
            foreach (string cookie in cookies)
            {
                // Blank entries, such as the one left by a trailing newline, are skipped.
                if (string.IsNullOrEmpty(cookie))
                    continue;
                Cookie obj = _parse(cookie);
                // Lines that hold only attributes, such as "path=/; secure", fail check and are
                // dropped.
                if (obj.check())
                    __cookies[obj["key"]] = obj;
            }
        }
    }

    public void appendToHeader(URLRequestHeader RequestHeader)
    {
        string setcookie = string.Empty;
        // Hashtable order is not defined, so the order of pairs in the header is unspecified.
        foreach (DictionaryEntry kv in __cookies)
        {
            Cookie obj = (Cookie)kv.Value;
            setcookie += obj["key"] + "=" + obj["value"] + "; ";
        }
        // Example: stored a=1 and b=2 build "a=1; b=2; ", which Trim turns into "a=1; b=2;". With
        // nothing stored, the header is set to an empty string.
        RequestHeader[__COOKIE_REQUEST_META_KEY] = setcookie.Trim();
    }

    /// <summary>
    /// Attribute names with a value match in any case; flag names match only in lower case. Any
    /// other name=value pair is taken as the cookie
    /// itself, and the last such pair wins.
    /// </summary>
    private Cookie _parse(string setcookie)
    {
        Cookie cookie = new Cookie();
        string[] parts = setcookie.Split(';');
        foreach (string part in parts)
        {
            if (string.IsNullOrEmpty(part))
                continue;
            // Only the first '=' separates name from value, so "token=a=b" gives name "token" and
            // value "a=b".
            int s = part.IndexOf('=');
            if (s > -1)
            {
                string key = part.Substring(0, s).Trim();
                string val = part.Substring(s + 1, part.Length - s - 1).Trim();
                switch (key.ToLowerInvariant())
                {
                    case "expires": cookie["expires"] = val; break;
                    case "max-age": cookie["max-age"] = val; break;
                    case "path": cookie["path"] = val; break;
                    case "domain": cookie["domain"] = val; break;
                    default:
                        {
                            cookie["key"] = key;
                            cookie["value"] = val;
                        }; break;
                }
            }
            else
            {
                switch (part.Trim())
                {
                    case "secure": cookie["secure"] = true; break;
                    case "httponly": cookie["httponly"] = true; break;
                }
            }
        }
        return cookie;
    }

    /// <summary>
    /// Entries use the keys "key", "value", "expires", "max-age", "path" and "domain" with string
    /// values, plus "secure" and "httponly" set to true when those flags are present.
    /// </summary>
    public class Cookie : Hashtable
    {
        public Cookie() { }
        /// <summary>
        /// Requires both entries to exist, not to be non-empty, so "a=" passes with an empty value.
        /// </summary>
        public bool check()
        {
            bool bRet = true;
            if (!ContainsKey("key") || !ContainsKey("value"))
            {
                bRet = false;
            }
            return bRet;
        }
    }

    /// <summary>
    /// Keyed by cookie name. Expiry, path and domain are parsed but are not consulted when
    /// appendToHeader builds the header.
    /// </summary>
    private Hashtable __cookies = new Hashtable();
}
