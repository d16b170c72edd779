/// <summary>
/// An asset bundle on the server: its path without ".assetbundle", and the version it is cached at.
/// </summary>
[System.Serializable]
public class ABInfo
{
	public string pathName;
	public int version;

	public ABInfo(string pathName, int version)
	{
		this.pathName = pathName;
		this.version = version;
	}
}
