// Stand-in for Metsys.Bson's BSON.ToBSON / BSON.Parse, handing on to Newtonsoft.Json.Bson. Parse into
// Dictionary<string, object> gives the same types as the game's JSON path: nested documents as
// Dictionary<string, object>, arrays as ArrayList, whole numbers as long, other numbers as double.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Bson;
using Newtonsoft.Json.Linq;

namespace Metsys.Bson
{
	public static class BSON
	{
		/// <summary>
		/// Dictionaries become documents, other enumerables arrays, plain objects documents of their
		/// public members.
		/// </summary>
		public static byte[] ToBSON(object document)
		{
			using (MemoryStream stream = new MemoryStream())
			{
				using (BsonDataWriter writer = new BsonDataWriter(stream))
				{
					JsonSerializer.CreateDefault().Serialize(writer, document);
				}
				return stream.ToArray();
			}
		}

		public static T Parse<T>(byte[] objectData) where T : class
		{
			using (BsonDataReader reader = new BsonDataReader(new MemoryStream(objectData)))
			{
				JToken token = JToken.ReadFrom(reader);
				if (typeof(T) == typeof(Dictionary<string, object>) || typeof(T) == typeof(object))
				{
					return (T)ToObject(token);
				}
				return token.ToObject<T>();
			}
		}

		static object ToObject(JToken token)
		{
			switch (token.Type)
			{
				case JTokenType.Object:
					Dictionary<string, object> dict = new Dictionary<string, object>();
					foreach (JProperty property in ((JObject)token).Properties())
					{
						dict[property.Name] = ToObject(property.Value);
					}
					return dict;
				case JTokenType.Array:
					ArrayList list = new ArrayList();
					foreach (JToken item in (JArray)token)
					{
						list.Add(ToObject(item));
					}
					return list;
				default:
					return ((JValue)token).Value;
			}
		}
	}
}
