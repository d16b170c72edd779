/// <summary>
/// The list of files PreDownloadStage fetches before the game starts. PreDownloadStage keeps its
/// queue in its own fields, so this carries nothing yet.
/// </summary>
public class PreDownloadList
{
}
