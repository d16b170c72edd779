/// <summary>
/// An Array entry of DataStructList: the field id and the type of its elements.
/// </summary>
public class ArrayMap
{
	public string id;
	public string valueType;
}
