using UnityEngine;

/// <summary>
/// The release switch shared by DebugMenu and the other debug helpers. A build that is not a
/// debug build starts in release mode.
/// </summary>
public static class DebugMenuIsRelease
{
	public static bool isRelease = !Debug.isDebugBuild;
}
