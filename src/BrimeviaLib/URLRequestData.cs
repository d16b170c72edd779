/*
 * Wraps a name/value collection of form fields and renders it as a URL-encoded query string.
 */
using System;
using System.Collections.Specialized;

namespace BrimeviaLib
{
	#region data
	public class URLRequestData
	{
		private NameValueCollection __data;
		
		public URLRequestData()
		{
			__data = new NameValueCollection();
		}
		
		public string this[string key]
		{
			// A missing key yields null from the collection, so reading it throws; call IsExists
			// first.
			get {return __data[key].ToString();}
			set {__data.Set(key, value.ToString());}
		}
		
		public bool IsExists(string key)
		{
			return (__data[key]==null? false : true);
		}
		
		public override string ToString()
		{
			// Keys and values are percent-escaped and paired, e.g. a="x y", b="1" gives
			// a=x%20y&b=1.
			return string.Join("&", Array.ConvertAll(__data.AllKeys, key => String.Format("{0}={1}", Uri.EscapeDataString(key), Uri.EscapeDataString(__data[key]))));
		}

		public int Count
		{
			get
			{
				return __data.Count;
			}
		}

		public string GetKey(int iIndex)
		{
			return __data.GetKey(iIndex);
		}
		
		public string Get(int iIndex)
		{
			return __data.Get(iIndex);
		}
	}
	#endregion

}
