using System.IO;

/// <summary>
/// When the game scripts were built, for the debug menu's header.
/// </summary>
public static class DebugMenuBuildTime
{
	/// <summary>
	/// The write time of the assembly holding the scripts, or an empty string when it has no file.
	/// </summary>
	public static string GetScriptBuildDateTime()
	{
		string path = typeof(DebugMenuBuildTime).Assembly.Location;
		if (string.IsNullOrEmpty(path) || !File.Exists(path))
			return string.Empty;
		return "Build: " + File.GetLastWriteTime(path).ToString("yyyy/MM/dd HH:mm:ss");
	}
}
