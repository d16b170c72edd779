using UnityEngine;
using System.Collections.Generic;
using System.Text;

/// <summary>
/// Lists what is loaded, for finding leaks from the debug menu. Each list is logged, and with
/// mail set it is also mailed to the developers.
/// </summary>
public static class DetectLeaks
{
	/// <summary>
	/// Names seen by the last game object listing, for the diff listing.
	/// </summary>
	private static List<string> m_prevGameObjectNames = new List<string>();

	public static void ListLoadedTextures(bool mail)
	{
		Report(" Loaded Textures", Object.FindObjectsOfType(typeof(Texture)), mail);
	}

	public static void ListLoadedAudio(bool mail)
	{
		Report(" Loaded Sounds", Object.FindObjectsOfType(typeof(AudioClip)), mail);
	}

	public static void ListLoadedGameObjects(bool mail)
	{
		Object[] objects = Object.FindObjectsOfType(typeof(GameObject));
		m_prevGameObjectNames.Clear();
		foreach (Object obj in objects)
			m_prevGameObjectNames.Add(obj.name);
		Report(" Loaded GameObjects", objects, mail);
	}

	/// <summary>
	/// Lists the game objects whose names the previous game object listing did not have, then
	/// takes the current ones as the new base.
	/// </summary>
	public static void ListDiffLoadedGameObjects(bool mail)
	{
		Object[] objects = Object.FindObjectsOfType(typeof(GameObject));
		List<Object> added = new List<Object>();
		List<string> names = new List<string>();
		foreach (Object obj in objects)
		{
			if (!m_prevGameObjectNames.Contains(obj.name))
				added.Add(obj);
			names.Add(obj.name);
		}
		m_prevGameObjectNames = names;
		Report(" Diff Loaded GameObjects", added.ToArray(), mail);
	}

	static void Report(string title, Object[] objects, bool mail)
	{
		StringBuilder sb = new StringBuilder();
		sb.Append(title.Trim() + ": " + objects.Length + "\n");
		foreach (Object obj in objects)
			sb.Append(obj.name + "\n");

		Debug.Log(sb.ToString());
		if (mail)
			DebugMenu.SendMailToDevelopers(title, sb.ToString());
	}
}
