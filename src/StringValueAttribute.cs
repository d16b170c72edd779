using System;

/// <summary>
/// String enumerations can now have string values.
/// </summary>
public class StringValueAttribute : Attribute
{
	public StringValueAttribute(string value) { StringValue = value; }
	public string StringValue { get; protected set; }
}
