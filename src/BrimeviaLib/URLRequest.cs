/*
 * Describes one HTTP request: a URL checked against a regex, form data, headers, a method and a
 * timeout, plus a slot for the response once it arrives. The shorter constructors chain into the
 * full one and supply empty data and headers, so every instance holds non-null data and header
 * objects.
 */
using System;
using System.Text.RegularExpressions;

namespace BrimeviaLib
{
	#region data
	public class URLRequest
	{
		private string             __url;
		private string             __method;
		private int                __timeout;
		
		private URLRequestHeader   __header;
		private URLRequestData     __data;
		private URLResponse        __response;

		public URLRequest(string url) : this (url, new URLRequestData())
		{;}
		public URLRequest(string url, URLRequestData data) : this (url, data, new URLRequestHeader())
		{;}
		public URLRequest(string url, URLRequestData data, URLRequestHeader header)
		{
			// check url
			if (string.IsNullOrEmpty(url))
			{
				throw new ArgumentException("The parameter of Url could not be empty or null.");
			}
			Regex  r = new Regex(@"(([a-zA-Z][0-9a-zA-Z+\-\.]*:)?/{0,2}[0-9a-zA-Z;/?:@&=+$\.\-_!~*'()%]+)?(#[0-9a-zA-Z;/?:@&=+$\.\-_!~*'()%]+)?");
			if (!r.IsMatch(url))
			{
				throw new ArgumentException("The Url's format is invalid.");
			}

			// check header
			if (header == null)
			{
				throw new ArgumentNullException("The parameter of Header could not be null.");
			}
			// check data
			if (data == null)
			{
				throw new ArgumentNullException("The parameter of Data could not be null.");
			}

			// updateing info
			this.__url       = url;
			// New requests start as POST with a timeout of 60; both can be changed through the
			// properties.
			this.__method    = "POST";
			this.__timeout   = 60;
			this.__data      = data;
			this.__header    = header;
		}
				
		public string url            {get{return this.__url;}}
		/// <summary>
		/// Only "POST" or "post" give POST; any other value, including "Post", switches the request
		/// to GET.
		/// </summary>
		public string method         {get{return this.__method;}   set{__method = (value=="POST" || value=="post" ? "POST" : "GET");}}
		public int    timeout        {get{return this.__timeout;}  set{this.__timeout = value;}}
				
		public URLRequestHeader header{get{return this.__header;}}
		public URLRequestData   data  {get{return this.__data;}}
		public URLResponse response   {get{return this.__response;}    set{this.__response = value;}}

		public bool isGet()
		{
			return (this.__method == "GET" ? true : false);
		}
		
		public bool isPost()
		{
			// The setter only stores GET or POST, so anything that is not GET counts as POST.
			return !this.isGet();
		}
	}
	#endregion

}
