/// <summary>
/// The paths and version UtilityConfig.UpdateAllPaths applies.
/// </summary>
public class GameConfig
{
	public string fileServerPath = string.Empty;
	public string gameVersion = string.Empty;
}
