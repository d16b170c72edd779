// Stand-in for Facebook.MiniJSON.Json, the JSON reader and writer that ships with the Facebook SDK
// for Unity. It reads and writes through the fastJSON stand-in and gives back MiniJSON's types:
// objects as Dictionary<string, object>, arrays as List<object>, whole numbers as long, other
// numbers as double, strings, bools and null.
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
				return fastJSON.JSON.Read(json, true);
			}
			catch (System.Text.Json.JsonException)
			{
				return null;
			}
		}

		public static string Serialize(object obj)
		{
			return fastJSON.JSON.Instance.ToJSON(obj);
		}
	}
}
