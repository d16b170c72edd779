/// <summary>
/// Two item kinds, where Magnet is 0 and so the default value.
/// </summary>
public enum ItemType
{
	Magnet,
	Backward
}
