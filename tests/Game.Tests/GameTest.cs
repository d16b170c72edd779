using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using Prime31;
using UnityEngine;

namespace Game.Tests
{
	/// <summary>Each test starts as a new start of the program: a fresh stand-in engine with its own data folder, and the game's statics as a new process has them.</summary>
	public abstract class GameTest : IDisposable
	{
		protected readonly string DataPath;

		protected GameTest()
		{
			DataPath = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(DataPath);
			RestartGame();
		}

		/// <summary>A new start of the program on this test's data folder: a fresh engine and the game's statics as a new process has them.</summary>
		protected void RestartGame()
		{
			EngineLoop.Reset(DataPath);
			GameStatics.Reset();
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

		/// <summary>One finger on the screen point; the touch input reads it, the game a frame later.</summary>
		protected static void Finger(TouchPhase phase, Vector2 at)
		{
			Input.SetTouches(new Touch { fingerId = 0, phase = phase, position = at });
			EngineLoop.Run(2);
		}

		/// <summary>A finger put down on the screen point and lifted the next frame.</summary>
		internal static void Tap(Vector2 at)
		{
			Input.SetTouches(new Touch { fingerId = 0, phase = TouchPhase.Began, position = at });
			EngineLoop.Frame();
			Input.SetTouches(new Touch { fingerId = 0, phase = TouchPhase.Ended, position = at });
			EngineLoop.Run(3);
		}

		/// <summary>A port of 127.0.0.1 nothing listens on, for a server of the test's own.</summary>
		internal static int FreePort()
		{
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			return port;
		}

		public void Dispose()
		{
			EngineLoop.Reset(DataPath);
			try { Directory.Delete(DataPath, true); } catch (IOException) { }
		}
	}

	/// <summary>
	/// The static state of the game as a new start of the program has it. The tests share one
	/// process, so without this a test would meet the singletons, tables, session, save slot, event
	/// listeners, message handlers and flags the tests before it left. Every static field of the
	/// game's own classes (and of the plain stand-ins) is cleared and its initializers run again;
	/// the engine stand-in has its own reset (EngineLoop.Reset), and the stand-ins that keep
	/// read-only tables are put back through their own resets.
	/// </summary>
	static class GameStatics
	{
		sealed class Statics
		{
			public Type Type;
			public FieldInfo[] Fields;
			public Action Initializers;
		}

		static readonly Statics[] s_Types = Collect();

		static Statics[] Collect()
		{
			List<Statics> types = new List<Statics>();
			foreach (Type type in typeof(StageEntry).Assembly.GetTypes())
			{
				if (type.Namespace == "UnityEngine" || type.IsGenericTypeDefinition || type.IsDefined(typeof(CompilerGeneratedAttribute), false))
					continue;
				FieldInfo[] fields = type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.Where(f => !f.IsLiteral).ToArray();
				// Read-only statics cannot be set again (only stand-ins have them; see Reset).
				if (fields.Length == 0 || fields.Any(f => f.IsInitOnly))
					continue;
				types.Add(new Statics { Type = type, Fields = fields, Initializers = Initializers(type) });
			}
			// Other classes' static constructors register their listeners with the event tables
			// (DialogSystem), so the tables come back first.
			return types.OrderBy(t => t.Type == typeof(Telmeno.EventManager) ? 0 : 1).ToArray();
		}

		/// <summary>
		/// A call of the class's static constructor (its field initializers), or null if it has none.
		/// Reflection runs a static constructor only the first time; an emitted call runs it again.
		/// </summary>
		static Action Initializers(Type type)
		{
			if (type.TypeInitializer == null)
				return null;
			DynamicMethod method = new DynamicMethod("Initialize" + type.Name, null, Type.EmptyTypes, type.Module, true);
			ILGenerator il = method.GetILGenerator();
			il.Emit(OpCodes.Call, type.TypeInitializer);
			il.Emit(OpCodes.Ret);
			return (Action)method.CreateDelegate(typeof(Action));
		}

		public static void Reset()
		{
			// Every class is initialised first, so that none runs its static constructor later on its
			// own, on top of the reset or into an event table the reset has emptied.
			foreach (Statics statics in s_Types)
				RuntimeHelpers.RunClassConstructor(statics.Type.TypeHandle);
			foreach (Statics statics in s_Types)
				foreach (FieldInfo field in statics.Fields)
					field.SetValue(null, null);
			foreach (Statics statics in s_Types)
				if (statics.Initializers != null) statics.Initializers();

			FB.StandInReset();
			GoogleIAB.StandInReset();
			MasterAudio.MixerMuted = false;
			MasterAudio.PlaylistsMuted = false;
		}
	}
}
