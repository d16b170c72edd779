using System;
using System.Text;
using System.Security.Cryptography;
using BrimeviaLib;

/// <summary>
/// The reverse of RPCEncrypt: decrypt takes Base64 of IV and AES-128 ciphertext; the decoding
/// methods undo the plain Base64 of getEncodingString. A wrong key or damaged text throws.
/// </summary>
public class RPCDecrypt
{
	private byte[] __result;

	public void decrypt(string data, byte[] key)
	{
		byte[] raw = Base64.decode(data);
		using (Aes aes = Aes.Create())
		{
			aes.Key = key;
			int ivLength = aes.BlockSize / 8;
			byte[] iv = new byte[ivLength];
			Buffer.BlockCopy(raw, 0, iv, 0, ivLength);
			__result = aes.DecryptCbc(new ReadOnlySpan<byte>(raw, ivLength, raw.Length - ivLength), iv, PaddingMode.PKCS7);
		}
	}

	public byte[] getBytes()
	{
		return __result;
	}

	public string getString()
	{
		return Encoding.UTF8.GetString(__result);
	}

	public byte[] getDecodingBytes(string data)
	{
		return Base64.decode(data);
	}

	public string getDecodingString(string data)
	{
		return Encoding.UTF8.GetString(Base64.decode(data));
	}
}
