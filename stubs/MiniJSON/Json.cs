// Stand-in for Facebook.MiniJSON.Json, the JSON reader and writer that ships with the Facebook SDK
// for Unity. It parses and writes JSON for real through System.Text.Json and gives back MiniJSON's
// types: objects as Dictionary<string, object>, arrays as List<object>, whole numbers as long, other
// numbers as double, strings, bools and null.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;

namespace Facebook.MiniJSON
{
	public static class Json
	{
		/// <summary>
		/// Returns null for null or malformed text, as MiniJSON does.
		/// </summary>
		public static object Deserialize(string json)
		{
			if (json == null)
			{
				return null;
			}
			try
			{
				using (System.Text.Json.JsonDocument doc = System.Text.Json.JsonDocument.Parse(json))
				{
					return ToObject(doc.RootElement);
				}
			}
			catch (System.Text.Json.JsonException)
			{
				return null;
			}
		}

		/// <summary>
		/// Dictionaries become objects (keys through ToString), other enumerables arrays; any other
		/// value that is not a string, bool, char or number is written as its ToString().
		/// </summary>
		public static string Serialize(object obj)
		{
			using (MemoryStream stream = new MemoryStream())
			{
				System.Text.Json.JsonWriterOptions options = new System.Text.Json.JsonWriterOptions();
				options.Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping;
				using (System.Text.Json.Utf8JsonWriter writer = new System.Text.Json.Utf8JsonWriter(stream, options))
				{
					WriteValue(writer, obj);
				}
				return Encoding.UTF8.GetString(stream.ToArray());
			}
		}

		static object ToObject(System.Text.Json.JsonElement element)
		{
			switch (element.ValueKind)
			{
				case System.Text.Json.JsonValueKind.Object:
					Dictionary<string, object> dict = new Dictionary<string, object>();
					foreach (System.Text.Json.JsonProperty property in element.EnumerateObject())
					{
						dict[property.Name] = ToObject(property.Value);
					}
					return dict;
				case System.Text.Json.JsonValueKind.Array:
					List<object> list = new List<object>();
					foreach (System.Text.Json.JsonElement item in element.EnumerateArray())
					{
						list.Add(ToObject(item));
					}
					return list;
				case System.Text.Json.JsonValueKind.String:
					return element.GetString();
				case System.Text.Json.JsonValueKind.Number:
					long whole;
					if (element.TryGetInt64(out whole))
					{
						return whole;
					}
					return element.GetDouble();
				case System.Text.Json.JsonValueKind.True:
					return true;
				case System.Text.Json.JsonValueKind.False:
					return false;
				default:
					return null;
			}
		}

		static void WriteValue(System.Text.Json.Utf8JsonWriter writer, object value)
		{
			if (value == null)
			{
				writer.WriteNullValue();
			}
			else if (value is string)
			{
				writer.WriteStringValue((string)value);
			}
			else if (value is bool)
			{
				writer.WriteBooleanValue((bool)value);
			}
			else if (value is char)
			{
				writer.WriteStringValue(value.ToString());
			}
			else if (value is IDictionary)
			{
				writer.WriteStartObject();
				foreach (DictionaryEntry entry in (IDictionary)value)
				{
					writer.WritePropertyName(entry.Key.ToString());
					WriteValue(writer, entry.Value);
				}
				writer.WriteEndObject();
			}
			else if (value is IEnumerable)
			{
				writer.WriteStartArray();
				foreach (object item in (IEnumerable)value)
				{
					WriteValue(writer, item);
				}
				writer.WriteEndArray();
			}
			else if (value is float || value is double)
			{
				double number = Convert.ToDouble(value, CultureInfo.InvariantCulture);
				if (double.IsNaN(number) || double.IsInfinity(number))
				{
					writer.WriteStringValue(number.ToString(CultureInfo.InvariantCulture));
				}
				else if (value is float)
				{
					writer.WriteNumberValue((float)value);
				}
				else
				{
					writer.WriteNumberValue(number);
				}
			}
			else if (value is decimal)
			{
				writer.WriteNumberValue((decimal)value);
			}
			else if (value is ulong)
			{
				writer.WriteNumberValue((ulong)value);
			}
			else if (value is sbyte || value is byte || value is short || value is ushort || value is int || value is uint || value is long)
			{
				writer.WriteNumberValue(Convert.ToInt64(value, CultureInfo.InvariantCulture));
			}
			else
			{
				writer.WriteStringValue(value.ToString());
			}
		}
	}
}
