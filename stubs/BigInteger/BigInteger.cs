// Stand-in for the BigInteger class (the Mono.Math API: GenerateRandom, SetBit, Parse, ModPow, GetBytes,
// ToString) that the RPC key exchange uses, handing on to System.Numerics.BigInteger. Values are
// non-negative; GetBytes gives the magnitude big-endian with no leading zero bytes.
using System.Globalization;
using System.Security.Cryptography;

public class BigInteger
{
	private System.Numerics.BigInteger value;

	private BigInteger(System.Numerics.BigInteger value)
	{
		this.value = value;
	}

	/// <summary>
	/// A random number of exactly the given bit length: its top bit is set.
	/// </summary>
	public static BigInteger GenerateRandom(int bits)
	{
		byte[] random = new byte[(bits + 7) / 8];
		RandomNumberGenerator.Fill(random);
		System.Numerics.BigInteger number = new System.Numerics.BigInteger(random, true, true);
		System.Numerics.BigInteger top = System.Numerics.BigInteger.One << (bits - 1);
		number = (number & ((top << 1) - 1)) | top;
		return new BigInteger(number);
	}

	public void SetBit(uint bitNum)
	{
		value |= System.Numerics.BigInteger.One << (int)bitNum;
	}

	/// <summary>
	/// Reads a decimal number.
	/// </summary>
	public static BigInteger Parse(string number)
	{
		return new BigInteger(System.Numerics.BigInteger.Parse(number, NumberStyles.Integer, CultureInfo.InvariantCulture));
	}

	public BigInteger ModPow(BigInteger exp, BigInteger n)
	{
		return new BigInteger(System.Numerics.BigInteger.ModPow(value, exp.value, n.value));
	}

	public byte[] GetBytes()
	{
		return value.ToByteArray(true, true);
	}

	public override string ToString()
	{
		return value.ToString(CultureInfo.InvariantCulture);
	}
}
