// The host's part of the boot scene, which is not among the scripts: it creates the objects the
// boot scene holds and runs frames on the stand-in engine until the main menu is asked for.
using System;
using UnityEngine;

public static class Boot
{
	public const int FrameLimit = 3000;

	/// <summary>
	/// Creates the boot scene's objects and returns the StageEntry object. Without the emulator the
	/// game talks to the server named by the DemoServer entry of ServerInfoList.xml.
	/// </summary>
	public static GameObject CreateBootScene(bool useEmulator = true)
	{
		GameObject uiRoot = new GameObject("UI Root", typeof(UIRoot));
		GameObject uiCamera = new GameObject("Camera", typeof(Camera), typeof(UICamera));
		uiCamera.transform.parent = uiRoot.transform;
		foreach (string anchor in new string[] { "UI_Anchor_Center", "UI_Anchor_Top", "UI_Anchor_Bottom" })
			new GameObject(anchor).transform.parent = uiCamera.transform;

		GameObject entry = new GameObject("StageEntry");
		entry.SetActive(false);
		StageEntry stageEntry = entry.AddComponent<StageEntry>();
		stageEntry.CanShowLanguage = new SystemLanguage[0];
		entry.AddComponent<HttpHandler>().useEmulator = useEmulator;
		entry.AddComponent<InitMgr>();
		// FacebookConnect updates before ServerSessionUpdate, which reads the Facebook state it
		// moves on: a friend-level reply must find it past GET_FRIEND_PICTURE in the same frame.
		entry.AddComponent<FacebookConnect>();
		entry.AddComponent<ServerSessionUpdate>();
		entry.AddComponent<CountDownManager>();
		entry.AddComponent<PurchaseManagerSwitch>();
		entry.AddComponent<DatabaseManager>();
		entry.SetActive(true);

		new GameObject("UIGame").AddComponent<APUIGame>();
		return entry;
	}

	/// <summary>Runs frames until the main menu scene is loaded or the frame limit is reached.</summary>
	public static bool RunToMainMenu(int frameLimit = FrameLimit)
	{
		return EngineLoop.RunUntil(() => Application.loadedLevelName == "MainMenu", frameLimit);
	}
}
