using System;
using System.Text;
using System.Security.Cryptography;
using BrimeviaLib;

/// <summary>
/// Encrypts request data for RPCService with AES-128 (CBC, PKCS7 padding) under the 16-byte key of
/// the key exchange. getString gives Base64 of a fresh 16-byte IV followed by the ciphertext;
/// getEncodingString gives plain Base64 of the data, used while no key is agreed.
/// </summary>
public class RPCEncrypt
{
	private byte[] __result;

	public void encrypt(byte[] data, byte[] key)
	{
		using (Aes aes = Aes.Create())
		{
			aes.Key = key;
			aes.GenerateIV();
			byte[] iv = aes.IV;
			byte[] cipher = aes.EncryptCbc(data, iv, PaddingMode.PKCS7);
			__result = new byte[iv.Length + cipher.Length];
			Buffer.BlockCopy(iv, 0, __result, 0, iv.Length);
			Buffer.BlockCopy(cipher, 0, __result, iv.Length, cipher.Length);
		}
	}

	public void encrypt(string data, byte[] key)
	{
		encrypt(Encoding.UTF8.GetBytes(data), key);
	}

	public string getString()
	{
		return new string(Base64.encode(__result));
	}

	public string getEncodingString(byte[] data)
	{
		return new string(Base64.encode(data));
	}

	public string getEncodingString(string data)
	{
		return Base64.encode(data);
	}
}
