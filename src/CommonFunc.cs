using System;
using System.Reflection;

public static class CommonFunc
{
	/// <summary>
	/// The text of the member's StringValueAttribute, or null when it has none. Works as
	/// value.GetStringValue() and as CommonFunc.GetStringValue(value).
	/// </summary>
	public static string GetStringValue(this Enum value)
	{
		FieldInfo fieldInfo = value.GetType().GetField(value.ToString());
		if (fieldInfo == null)
		{
			return null;
		}

		StringValueAttribute[] attribs = fieldInfo.GetCustomAttributes(typeof(StringValueAttribute), false) as StringValueAttribute[];
		if (attribs == null || attribs.Length == 0)
		{
			return null;
		}
		return attribs[0].StringValue;
	}

	/// <summary>
	/// Local time as "yyyyMMddHHmmss", for backup file names.
	/// </summary>
	public static string getNowDateString()
	{
		return DateTime.Now.ToString("yyyyMMddHHmmss");
	}

	/// <summary>
	/// UTC time as "yyyyMMddHHmmss".
	/// </summary>
	public static string getNowDateUtc()
	{
		return DateTime.UtcNow.ToString("yyyyMMddHHmmss");
	}

	/// <summary>
	/// A new GUID written as a decimal number; a different one on every call.
	/// </summary>
	public static string getIntGuidString()
	{
		byte[] bytes = Guid.NewGuid().ToByteArray();
		return BitConverter.ToUInt64(bytes, 0).ToString();
	}
}
