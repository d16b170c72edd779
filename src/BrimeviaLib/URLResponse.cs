/*
 * Holds a response body as a string, returned by ToString, together with a link back to its
 * request.
 */
namespace BrimeviaLib
{
	public class URLResponse
	{
		private string __data;
		private URLRequest __request;

		public URLResponse()
		{}
		public URLResponse(string data)
		{
			__data = data;
		}

		public void setBody(string data)
		{
			__data = data;
		}

		public URLRequest request
		{
			get
			{
				return __request;
			}
			set
			{
				__request = value;
			}
		}

		public override string ToString()
		{
			return __data;
		}
	}
}
