/// <summary>
/// A Hashtable entry of DataStructList: the field id, the type of its values and of its keys.
/// </summary>
public class HashtableMap
{
	public string id;
	public string valueType;
	public string keyType;
}
