/// <summary>
/// One value DataParser read from a "name:type" header: the name, and the object built for it.
/// </summary>
public class ParserObejectMap
{
	public string name;
	public object targetObj;
}
