// Stand-in for fastJSON (the older API with JSON.Instance and JSONParamters). It parses and writes
// JSON for real through System.Text.Json and gives back the types its callers cast to: objects as
// Dictionary<string, object>, arrays as ArrayList, whole numbers as long, other numbers as double,
// strings, bools and null.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.Encodings.Web;

namespace fastJSON
{
	public class JSONParamters
	{
		/// <summary>
		/// When false, dictionary entries and object members whose value is null are left out.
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
			System.Text.Json.JsonDocumentOptions options = new System.Text.Json.JsonDocumentOptions();
			options.AllowTrailingCommas = true;
			using (System.Text.Json.JsonDocument doc = System.Text.Json.JsonDocument.Parse(json, options))
			{
				return ToObject(doc.RootElement);
			}
		}

		public string ToJSON(object obj)
		{
			return ToJSON(obj, new JSONParamters());
		}

		/// <summary>
		/// Writes dictionaries as objects (keys through ToString), other enumerables as arrays, enums
		/// by name, DateTime as "yyyy-MM-dd HH:mm:ss", byte[] as base64, and any other class or
		/// struct as an object of its public fields and its public read-write properties.
		/// </summary>
		public string ToJSON(object obj, JSONParamters param)
		{
			using (MemoryStream stream = new MemoryStream())
			{
				System.Text.Json.JsonWriterOptions options = new System.Text.Json.JsonWriterOptions();
				options.Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping;
				using (System.Text.Json.Utf8JsonWriter writer = new System.Text.Json.Utf8JsonWriter(stream, options))
				{
					WriteValue(writer, obj, param);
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
					ArrayList list = new ArrayList();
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

		static void WriteValue(System.Text.Json.Utf8JsonWriter writer, object value, JSONParamters param)
		{
			if (value == null || value is DBNull)
			{
				writer.WriteNullValue();
			}
			else if (value is string || value is char || value is Guid)
			{
				writer.WriteStringValue(value.ToString());
			}
			else if (value is bool)
			{
				writer.WriteBooleanValue((bool)value);
			}
			else if (value is Enum)
			{
				writer.WriteStringValue(value.ToString());
			}
			else if (value is DateTime)
			{
				writer.WriteStringValue(((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture));
			}
			else if (value is byte[])
			{
				writer.WriteStringValue(Convert.ToBase64String((byte[])value));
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
					if (entry.Value == null && !param.SerializeNullValues)
					{
						continue;
					}
					writer.WritePropertyName(entry.Key.ToString());
					WriteValue(writer, entry.Value, param);
				}
				writer.WriteEndObject();
			}
			else if (value is IEnumerable)
			{
				writer.WriteStartArray();
				foreach (object item in (IEnumerable)value)
				{
					WriteValue(writer, item, param);
				}
				writer.WriteEndArray();
			}
			else
			{
				WriteMembers(writer, value, param);
			}
		}

		static void WriteMembers(System.Text.Json.Utf8JsonWriter writer, object value, JSONParamters param)
		{
			writer.WriteStartObject();
			Type type = value.GetType();
			foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
			{
				WriteMember(writer, field.Name, field.GetValue(value), param);
			}
			foreach (PropertyInfo property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
			{
				if (property.CanRead && property.CanWrite && property.GetIndexParameters().Length == 0)
				{
					WriteMember(writer, property.Name, property.GetValue(value, null), param);
				}
			}
			writer.WriteEndObject();
		}

		static void WriteMember(System.Text.Json.Utf8JsonWriter writer, string name, object member, JSONParamters param)
		{
			if (member == null && !param.SerializeNullValues)
			{
				return;
			}
			writer.WritePropertyName(name);
			WriteValue(writer, member, param);
		}
	}
}
