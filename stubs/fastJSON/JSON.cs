// Stand-in for fastJSON (the older API with JSON.Instance and JSONParamters). It parses and writes
// JSON for real through System.Text.Json and gives back the types its callers cast to: objects as
// Dictionary<string, object>, arrays as ArrayList, whole numbers as long, other numbers as double,
// strings, bools and null. The MiniJSON stand-in reads and writes through it, the BSON one reads
// through it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace fastJSON
{
	public class JSONParamters
	{
		/// <summary>
		/// When false, dictionary entries whose value is null are left out.
		/// </summary>
		public bool SerializeNullValues = true;
	}

	public class JSON
	{
		public static readonly JSON Instance = new JSON();

		private JSON()
		{
		}

		/// <summary>
		/// Throws on malformed text.
		/// </summary>
		public object Parse(string json)
		{
			return Read(json, false);
		}

		public string ToJSON(object obj)
		{
			return Write(obj, true);
		}

		public string ToJSON(object obj, JSONParamters param)
		{
			return Write(obj, param.SerializeNullValues);
		}

		/// <summary>
		/// Parses the text, trailing commas allowed, giving arrays as List&lt;object&gt; when
		/// genericLists, else as ArrayList. Throws JsonException on malformed text.
		/// </summary>
		internal static object Read(string json, bool genericLists)
		{
			JsonDocumentOptions options = new JsonDocumentOptions();
			options.AllowTrailingCommas = true;
			using (JsonDocument doc = JsonDocument.Parse(json, options))
			{
				return ToObject(doc.RootElement, genericLists);
			}
		}

		/// <summary>
		/// Writes dictionaries as objects (keys through ToString), other enumerables as arrays, and
		/// any value that is not a string, bool or number (a char, an enum) as its ToString().
		/// </summary>
		internal static string Write(object obj, bool nullValues)
		{
			using (MemoryStream stream = new MemoryStream())
			{
				JsonWriterOptions options = new JsonWriterOptions();
				options.Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping;
				using (Utf8JsonWriter writer = new Utf8JsonWriter(stream, options))
				{
					WriteValue(writer, obj, nullValues);
				}
				return Encoding.UTF8.GetString(stream.ToArray());
			}
		}

		static object ToObject(JsonElement element, bool genericLists)
		{
			switch (element.ValueKind)
			{
				case JsonValueKind.Object:
					Dictionary<string, object> dict = new Dictionary<string, object>();
					foreach (JsonProperty property in element.EnumerateObject())
					{
						dict[property.Name] = ToObject(property.Value, genericLists);
					}
					return dict;
				case JsonValueKind.Array:
					IList list = genericLists ? new List<object>() : new ArrayList();
					foreach (JsonElement item in element.EnumerateArray())
					{
						list.Add(ToObject(item, genericLists));
					}
					return list;
				case JsonValueKind.String:
					return element.GetString();
				case JsonValueKind.Number:
					long whole;
					if (element.TryGetInt64(out whole))
					{
						return whole;
					}
					return element.GetDouble();
				case JsonValueKind.True:
					return true;
				case JsonValueKind.False:
					return false;
				default:
					return null;
			}
		}

		static void WriteValue(Utf8JsonWriter writer, object value, bool nullValues)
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
			else if (value is IDictionary)
			{
				writer.WriteStartObject();
				foreach (DictionaryEntry entry in (IDictionary)value)
				{
					if (entry.Value == null && !nullValues)
					{
						continue;
					}
					writer.WritePropertyName(entry.Key.ToString());
					WriteValue(writer, entry.Value, nullValues);
				}
				writer.WriteEndObject();
			}
			else if (value is IEnumerable)
			{
				writer.WriteStartArray();
				foreach (object item in (IEnumerable)value)
				{
					WriteValue(writer, item, nullValues);
				}
				writer.WriteEndArray();
			}
			else
			{
				writer.WriteStringValue(value.ToString());
			}
		}
	}
}
