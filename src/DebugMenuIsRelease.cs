using UnityEngine;

/// <summary>
/// The release switch shared by DebugMenu and the other debug helpers. A build that is not a
/// debug build starts in release mode.
/// </summary>
public static class DebugMenuIsRelease
{
	private static bool m_isRelease = !Debug.isDebugBuild;

	public static bool isRelease
	{
		get { return m_isRelease; }
		set { m_isRelease = value; }
	}
}
