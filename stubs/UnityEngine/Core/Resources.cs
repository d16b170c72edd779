// Stand-in for UnityEngine's Resources, TextAsset and AssetBundle. Resources.Load reads the folder
// Resources next to the game assembly: a text file (.txt, .csv, .json, .xml, .bytes, ...) named by
// its path without extension comes back as a TextAsset. Art or a prefab that isn't there comes
// back as a blank placeholder of the asked type (a GameObject when no type is asked, an AudioClip
// under Audio/, where the game keeps its sounds): a template that is not in the scene, which
// Instantiate copies. A load gives the same object each time.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		byte[] m_Bytes;

		internal TextAsset(string name, byte[] bytes)
		{
			this.name = name;
			m_Bytes = bytes;
		}

		public string text { get { return Decode(m_Bytes); } }

		internal static string Decode(byte[] bytes)
		{
			using (StreamReader reader = new StreamReader(new MemoryStream(bytes), Encoding.UTF8, true))
				return reader.ReadToEnd();
		}
	}

	/// <summary>A downloaded bundle: its main asset is the downloaded file as a TextAsset.</summary>
	public class AssetBundle : Object
	{
		Object m_MainAsset;

		internal AssetBundle(Object mainAsset) { m_MainAsset = mainAsset; }

		public Object mainAsset { get { return m_MainAsset; } }

		public void Unload(bool unloadAllLoadedObjects)
		{
			if (unloadAllLoadedObjects && m_MainAsset != null) m_MainAsset.m_Destroyed = true;
			m_MainAsset = null;
		}
	}

	public sealed class Resources
	{
		static readonly string[] s_TextExtensions = { ".txt", ".csv", ".json", ".xml", ".bytes", ".html", ".htm", ".yaml", ".fnt" };
		static readonly Dictionary<string, Object> s_Loaded = new Dictionary<string, Object>();

		public static Object Load(string path) { return Load(path, typeof(Object)); }

		public static Object Load(string path, Type systemTypeInstance)
		{
			string key = systemTypeInstance.FullName + ":" + path;
			Object obj;
			if (s_Loaded.TryGetValue(key, out obj) && obj != null) return obj;
			string name = Path.GetFileName(path);
			string file = FindText(path);
			if (file != null && systemTypeInstance.IsAssignableFrom(typeof(TextAsset)))
				obj = new TextAsset(name, File.ReadAllBytes(file));
			else if (systemTypeInstance == typeof(TextAsset))
				obj = null;
			else
				obj = Placeholder(systemTypeInstance == typeof(Object) && path.StartsWith("Audio/", StringComparison.Ordinal) ? typeof(AudioClip) : systemTypeInstance, name);
			if (obj != null) s_Loaded[key] = obj;
			return obj;
		}

		/// <summary>A blank object of the type: a template GameObject for a GameObject or a component, else a new instance.</summary>
		internal static Object Placeholder(Type type, string name)
		{
			if (type == typeof(Object) || type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
			{
				GameObject go = GameObject.Create(name, true);
				if (type == typeof(Object) || type == typeof(GameObject)) return go;
				return type == typeof(Transform) ? go.transform : go.AddComponent(type);
			}
			if (type.IsAbstract || !typeof(Object).IsAssignableFrom(type)) return null;
			Object obj = (Object)Object.NewInstance(type);
			obj.name = name;
			return obj;
		}

		public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { isDone = true, progress = 1f }; }

		/// <summary>Drops the asset from what Load hands out; a later Load gives a fresh one.</summary>
		public static void UnloadAsset(Object assetToUnload)
		{
			foreach (KeyValuePair<string, Object> pair in new List<KeyValuePair<string, Object>>(s_Loaded))
				if (ReferenceEquals(pair.Value, assetToUnload)) s_Loaded.Remove(pair.Key);
		}

		internal static void Reset() { s_Loaded.Clear(); }

		// The text file at the path (without extension) under Resources; names match regardless of case.
		static string FindText(string path)
		{
			string found = Path.Combine(AppContext.BaseDirectory, "Resources");
			string[] parts = path.Replace('\\', '/').Split('/');
			for (int i = 0; i < parts.Length && found != null; i++)
			{
				bool last = i == parts.Length - 1;
				if (!Directory.Exists(found)) return null;
				string exact = null, loose = null;
				foreach (string entry in last ? Directory.GetFiles(found) : Directory.GetDirectories(found))
				{
					if (last && Array.IndexOf(s_TextExtensions, Path.GetExtension(entry).ToLowerInvariant()) < 0) continue;
					string entryName = last ? Path.GetFileNameWithoutExtension(entry) : Path.GetFileName(entry);
					if (entryName == parts[i])
					{
						exact = entry;
						break;
					}
					if (loose == null && string.Equals(entryName, parts[i], StringComparison.OrdinalIgnoreCase)) loose = entry;
				}
				found = exact ?? loose;
			}
			return found;
		}
	}
}
