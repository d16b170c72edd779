/*
 * Static helpers convert between text, bytes and Base64 with .NET's Convert class, encoding
 * strings as UTF-8 first. Each helper catches any failure and rethrows it as a plain Exception
 * whose message prefixes the original message.
 */
using System;
using System.Text;

namespace BrimeviaLib
{
	#region Base64 Encode/DEecode
	public class Base64
	{

		public Base64()
		{}

		public static string encode(string data)
		{
			try
			{
				byte[]    encData_byte = new byte[data.Length];
				encData_byte = System.Text.Encoding.UTF8.GetBytes(data);
				string    encodedData = Convert.ToBase64String(encData_byte);
				return encodedData;
			}
			catch(Exception e)
			{
				throw new Exception("Error in base64Encode" + e.Message);
			}
		}

		public static char[] encode(byte[] data)
		{
			try
			{
				// Base64 emits 4 chars per 3-byte group, padding the last one; 5 bytes gives
				// ceil(5/3)=2 groups, so 8 chars.
				char[]    encodedData = new char[(int)(Math.Ceiling(data.Length / 3.0) * 4)];
				Convert.ToBase64CharArray(data, 0, data.Length, encodedData, 0);
				return encodedData;
			}
			catch(Exception e)
			{
				throw new Exception("Error in base64Encode" + e.Message);
			}
		}

		public static byte[] decode(string data)
		{
			try
			{
				byte[] decodedData = Convert.FromBase64String(data);
				return decodedData;
			}
			catch(Exception e)
			{
				throw new Exception("Error in base64Decode" + e.Message);
			}
		}
	}
	#endregion
}
