using System.Collections.Generic;
using UnityEngine;

namespace Telmeno
{
	/// <summary>
	/// Registry of the live UI objects by name. EventToUISpawner registers what it spawns (the
	/// panels of the Load...Panel events and the dialog panels) under its UIID, or the prefab name
	/// without "(Clone)"; RecyclePool unregisters a panel it sinks. A destroyed object is dropped
	/// the next time it is looked up, so GetObject gives null once a panel is gone.
	/// It also keeps the live UIBlockers: while one lives, each UI named in its blockUIs is locked
	/// under the key "UIBlocker-" + UIID, including a UI registered after the blocker.
	/// </summary>
	static public class UISystem
	{
		static Dictionary<string, GameObject> s_objects = new Dictionary<string, GameObject>();
		static List<UIBlocker> s_blockers = new List<UIBlocker>();

		public static GameObject GetObject(string name)
		{
			GameObject go;
			if (name != null && s_objects.TryGetValue(name, out go))
			{
				if (go != null)
					return go;
				s_objects.Remove(name);
			}
			return null;
		}

		/// <summary>
		/// A later object under the same name replaces the earlier one.
		/// </summary>
		public static void RegisterObject(GameObject go, string name)
		{
			s_objects[name] = go;

			foreach (UIBlocker ub in s_blockers)
			{
				if (ub != null && ub.blockUIs != null && System.Array.IndexOf(ub.blockUIs, name) >= 0)
					UILocker.LockRecursive(go, BlockKey(ub), true);
			}
		}

		/// <summary>
		/// Removes go under name, and under any other name it was registered with. A newer object
		/// registered under the same name stays.
		/// </summary>
		public static void UnregisterObject(GameObject go, string name)
		{
			List<string> names = new List<string>();
			foreach (KeyValuePair<string, GameObject> kv in s_objects)
			{
				if ((object)kv.Value == (object)go)
					names.Add(kv.Key);
			}
			foreach (string n in names)
				s_objects.Remove(n);
		}

		public static void Block(UIBlocker blocker)
		{
			if (s_blockers.Contains(blocker))
				return;
			s_blockers.Add(blocker);
			SetBlock(blocker, true);
		}

		public static void Unblock(UIBlocker blocker)
		{
			if (!s_blockers.Remove(blocker))
				return;
			SetBlock(blocker, false);
		}

		static void SetBlock(UIBlocker blocker, bool isLock)
		{
			if (blocker.blockUIs == null)
				return;
			foreach (string name in blocker.blockUIs)
			{
				GameObject go = GetObject(name);
				if (go != null)
					UILocker.LockRecursive(go, BlockKey(blocker), isLock);
			}
		}

		static string BlockKey(UIBlocker blocker)
		{
			return "UIBlocker-" + blocker.UIID;
		}

		/// <summary>
		/// Logs the registry and the blockers. With filter, only live objects that are active in the
		/// hierarchy are listed.
		/// </summary>
		public static void Dump(bool filter)
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			sb.AppendLine("UISystem: " + s_objects.Count + " objects, " + s_blockers.Count + " blockers");
			foreach (KeyValuePair<string, GameObject> kv in s_objects)
			{
				GameObject go = kv.Value;
				if (go == null)
				{
					if (!filter)
						sb.AppendLine("  " + kv.Key + ": destroyed");
					continue;
				}
				if (filter && !go.activeInHierarchy)
					continue;
				sb.AppendLine("  " + kv.Key + ": " + go.name + (go.activeInHierarchy ? "" : " (inactive)") + (UILocker.IsLock(go) ? " (locked)" : ""));
			}
			foreach (UIBlocker ub in s_blockers)
			{
				if (ub == null)
					continue;
				sb.AppendLine("  blocker " + ub.UIID + ": " + (ub.blockUIs != null ? string.Join(", ", ub.blockUIs) : ""));
			}
			Debug.Log(sb.ToString());
		}
	}
}
