/// <summary>
/// One entry of FileVersionList.xml: a bundle file and the version it must be cached at.
/// </summary>
public class DownloadFileInfo
{
	public string filename;
	public int version;
}
