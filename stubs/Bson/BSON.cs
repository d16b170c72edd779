// Stand-in for Metsys.Bson's BSON.ToBSON / BSON.Parse, handing on to Newtonsoft.Json.Bson. Parse
// gives the same types as the game's JSON path (the fastJSON stand-in reads the document): nested
// documents as Dictionary<string, object>, arrays as ArrayList, whole numbers as long, other numbers
// as double.
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Bson;
using Newtonsoft.Json.Linq;

namespace Metsys.Bson
{
	public static class BSON
	{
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
				return (T)fastJSON.JSON.Instance.Parse(JToken.ReadFrom(reader).ToString(Formatting.None));
			}
		}
	}
}
