// Stand-in for UnityEngine's Application and AsyncOperation. There are no scene files, so a level
// is a name: levels are numbered in the order they are first loaded. A load happens at the end of
// the frame: it destroys the old scene's objects (all but the DontDestroyOnLoad ones), sets
// loadedLevel and loadedLevelName and sends OnLevelWasLoaded. The paths point next to the game
// assembly (persistentDataPath at the folder EngineLoop.Reset gives). platform, systemLanguage and
// internetReachability can be set; OpenURL opens nothing and Quit only sends OnApplicationQuit.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		OSXEditor = 0,
		OSXPlayer = 1,
		WindowsPlayer = 2,
		OSXWebPlayer = 3,
		WindowsWebPlayer = 5,
		WindowsEditor = 7,
		IPhonePlayer = 8,
		Android = 11,
	}

	public enum NetworkReachability
	{
		NotReachable = 0,
		ReachableViaLocalAreaNetwork = 2,
	}

	public enum SystemLanguage
	{
		Chinese = 6,
		English = 10,
		French = 14,
		German = 15,
		Italian = 21,
		Japanese = 22,
		Korean = 23,
		Portuguese = 28,
		Russian = 30,
		Spanish = 34,
	}

	public class AsyncOperation : YieldInstruction
	{
		public bool isDone { get; internal set; }

		public float progress { get; internal set; }

		public bool allowSceneActivation { get; set; } = true;
	}

	public sealed class Application
	{
		sealed class Load
		{
			public string name;
			public int index;
			public bool additive;
			public AsyncOperation operation;
		}

		static readonly List<string> s_Levels = new List<string>();
		static readonly List<Load> s_Pending = new List<Load>();
		static string s_PersistentDataPath;

		public static int loadedLevel { get; private set; } = -1;

		public static string loadedLevelName { get; private set; } = "";

		public static bool isPlaying { get { return true; } }

		public static RuntimePlatform platform { get; set; } = RuntimePlatform.Android;

		public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;

		public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

		public static int targetFrameRate { get; set; } = -1;

		public static string dataPath { get { return AppContext.BaseDirectory.TrimEnd('/', '\\'); } }

		public static string streamingAssetsPath { get { return Path.Combine(dataPath, "StreamingAssets"); } }

		public static string persistentDataPath
		{
			get
			{
				if (s_PersistentDataPath == null) s_PersistentDataPath = Directory.CreateTempSubdirectory("persistent").FullName;
				return s_PersistentDataPath;
			}
		}

		public static void OpenURL(string url) { }

		/// <summary>Sends OnApplicationQuit to every script on an active object.</summary>
		public static void Quit() { EngineLoop.SendToAll("OnApplicationQuit", null); }

		public static void LoadLevel(string name) { Queue(name, false, null); }

		public static void LoadLevel(int index)
		{
			if (index < 0 || index >= s_Levels.Count)
			{
				Debug.LogError("Level '" + index + "' couldn't be loaded because it has not been added to the build settings.");
				return;
			}
			Queue(s_Levels[index], false, null);
		}

		public static void LoadLevelAdditive(string name) { Queue(name, true, null); }

		public static AsyncOperation LoadLevelAsync(string name) { return Queue(name, false, new AsyncOperation()); }

		public static AsyncOperation LoadLevelAdditiveAsync(string name) { return Queue(name, true, new AsyncOperation()); }

		static AsyncOperation Queue(string name, bool additive, AsyncOperation operation)
		{
			int index = s_Levels.IndexOf(name);
			if (index < 0)
			{
				index = s_Levels.Count;
				s_Levels.Add(name);
			}
			s_Pending.Add(new Load { name = name, index = index, additive = additive, operation = operation });
			return operation;
		}

		/// <summary>
		/// Runs the queued loads in order. An asynchronous load waiting for allowSceneActivation
		/// holds the ones behind it, at progress 0.9.
		/// </summary>
		internal static void LoadPending()
		{
			while (s_Pending.Count > 0)
			{
				Load load = s_Pending[0];
				if (load.operation != null)
				{
					load.operation.progress = 0.9f;
					if (!load.operation.allowSceneActivation) return;
				}
				s_Pending.RemoveAt(0);
				if (!load.additive)
				{
					foreach (GameObject go in EngineLoop.s_Objects.ToArray())
						if (!go.m_Destroyed && go.transform.m_Parent == null && !go.m_DontDestroy) EngineLoop.DestroyNow(go);
					loadedLevel = load.index;
					loadedLevelName = load.name;
				}
				if (load.operation != null)
				{
					load.operation.progress = 1f;
					load.operation.isDone = true;
				}
				EngineLoop.SendToAll("OnLevelWasLoaded", load.index);
			}
		}

		internal static void Reset(string persistentDataPath)
		{
			s_Levels.Clear();
			s_Pending.Clear();
			loadedLevel = -1;
			loadedLevelName = "";
			platform = RuntimePlatform.Android;
			systemLanguage = SystemLanguage.English;
			internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
			targetFrameRate = -1;
			s_PersistentDataPath = persistentDataPath;
			if (persistentDataPath != null) Directory.CreateDirectory(persistentDataPath);
		}
	}
}
