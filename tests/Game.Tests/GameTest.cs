using System;
using System.IO;
using UnityEngine;

namespace Game.Tests
{
	/// <summary>Each test starts on a fresh stand-in engine with its own data folder.</summary>
	public abstract class GameTest : IDisposable
	{
		protected readonly string DataPath;

		protected GameTest()
		{
			DataPath = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(DataPath);
			EngineLoop.Reset(DataPath);
		}

		/// <summary>Makes a GameObject whose components are set up before they wake.</summary>
		protected static T Make<T>(string name, Action<T> setup = null) where T : Component
		{
			GameObject go = new GameObject(name);
			go.SetActive(false);
			T comp = go.AddComponent<T>();
			if (setup != null) setup(comp);
			go.SetActive(true);
			return comp;
		}

		public virtual void Dispose()
		{
			EngineLoop.Reset(DataPath);
			try { Directory.Delete(DataPath, true); } catch (IOException) { }
		}
	}
}
