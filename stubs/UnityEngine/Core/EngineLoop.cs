// The stand-in engine's own entry, not Unity API: it runs frames for the start and the tests, in
// the order Unity runs them, with a fixed time step so a run repeats exactly. It also keeps the
// scene (live objects and scripts), calls the scripts' messages by reflection (private ones too),
// and resumes coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public static class EngineLoop
	{
		/// <summary>Seconds a frame takes (scaled by Time.timeScale for Time.deltaTime and Time.time).</summary>
		public static float Step = 1f / 30f;

		public static int FrameCount { get { return Time.frameCount; } }

		internal static readonly List<GameObject> s_Objects = new List<GameObject>();
		internal static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
		internal static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
		internal static readonly List<KeyValuePair<Object, double>> s_PendingDestroys = new List<KeyValuePair<Object, double>>();
		static readonly Dictionary<KeyValuePair<Type, string>, MethodInfo[]> s_Methods = new Dictionary<KeyValuePair<Type, string>, MethodInfo[]>();
		static int s_Tick;

		internal enum Wait { NextFrame, Seconds, EndOfFrame, FixedUpdate, Done }

		/// <summary>
		/// Destroys every object (OnDisable, OnDestroy) and resets Time, Input, Screen, the loaded
		/// level, PlayerPrefs, Resources and the other engine state. PlayerPrefs and
		/// Application.persistentDataPath use the given folder (a new temporary folder if none).
		/// </summary>
		public static void Reset(string persistentDataPath = null)
		{
			foreach (GameObject go in s_Objects.ToArray())
				if (go.transform.m_Parent == null) DestroyNow(go);
			s_Objects.Clear();
			s_Behaviours.Clear();
			s_Coroutines.Clear();
			s_PendingDestroys.Clear();
			Time.Reset();
			Input.Reset();
			Screen.Reset();
			Application.Reset(persistentDataPath);
			PlayerPrefs.Reset();
			Resources.Reset();
			WWW.Reset();
			Random.Reset();
			GUI.Reset();
		}

		/// <summary>
		/// One frame: Start for scripts not yet started, FixedUpdate steps, Update, coroutines,
		/// LateUpdate, OnGUI (one pass), end-of-frame coroutines, then the due destroys and level loads.
		/// </summary>
		public static void Frame()
		{
			Time.BeginFrame(Step);
			Input.BeginFrame(Step);
			WWW.Poll();
			RunStarts();
			while (Time.BeginFixedStep())
			{
				Call("FixedUpdate");
				Time.EndFixedStep();
				ResumeAll(Wait.FixedUpdate);
			}
			Call("Update");
			ResumeAll(Wait.NextFrame);
			Call("LateUpdate");
			Call("OnGUI");
			GUI.EndPass();
			ResumeAll(Wait.EndOfFrame);
			s_Coroutines.RemoveAll(c => c.m_Done);
			DestroyDue();
			Application.LoadPending();
		}

		public static void Run(int frames)
		{
			for (int i = 0; i < frames; i++) Frame();
		}

		/// <summary>Runs frames until done() holds (checked before each frame); false if maxFrames ran out first.</summary>
		public static bool RunUntil(Func<bool> done, int maxFrames)
		{
			for (int i = 0; i < maxFrames; i++)
			{
				if (done()) return true;
				Frame();
			}
			return done();
		}

		// ---- the scene and the lifecycle

		internal static void Register(GameObject go)
		{
			s_Objects.Add(go);
			foreach (Component c in go.m_Components)
				if (c is MonoBehaviour) s_Behaviours.Add((MonoBehaviour)c);
		}

		/// <summary>Brings the object and its children in line with whether they are now active in the hierarchy.</summary>
		internal static void Refresh(GameObject go)
		{
			bool live = go.activeInHierarchy;
			if (live == go.m_Live) return;
			go.m_Live = live;
			foreach (Component c in go.m_Components.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb == null || mb.m_Destroyed) continue;
				if (live) Wake(mb);
				else Sleep(mb, true);
			}
			foreach (Transform t in go.transform.m_Children.ToArray()) Refresh(t.gameObject);
		}

		/// <summary>Awake the first time the script is on a live object, then OnEnable if it is enabled.</summary>
		internal static void Wake(MonoBehaviour mb)
		{
			if (mb.m_Destroyed || !mb.m_GameObject.m_Live) return;
			if (!mb.m_Awoken)
			{
				mb.m_Awoken = true;
				Send(mb, "Awake", null);
			}
			if (mb.m_Enabled && !mb.m_Alive && !mb.m_Destroyed && mb.m_GameObject.m_Live)
			{
				mb.m_Alive = true;
				Send(mb, "OnEnable", null);
			}
		}

		internal static void Sleep(MonoBehaviour mb, bool stopCoroutines)
		{
			if (stopCoroutines)
				foreach (Coroutine c in s_Coroutines)
					if (c.m_Owner == (object)mb) c.m_Done = true;
			if (!mb.m_Alive) return;
			mb.m_Alive = false;
			Send(mb, "OnDisable", null);
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj.m_Destroyed) return;
			GameObject go = obj as GameObject;
			Component comp = obj as Component;
			if (go != null)
			{
				List<GameObject> tree = new List<GameObject>();
				CollectTree(go, tree);
				foreach (GameObject g in tree)
				{
					g.m_Live = false;
					foreach (Component c in g.m_Components.ToArray())
						if (c is MonoBehaviour) Sleep((MonoBehaviour)c, true);
				}
				foreach (GameObject g in tree)
					foreach (Component c in g.m_Components.ToArray())
						if (c is MonoBehaviour && ((MonoBehaviour)c).m_Awoken && !c.m_Destroyed) Send((MonoBehaviour)c, "OnDestroy", null);
				go.transform.Attach(null);
				foreach (GameObject g in tree)
				{
					g.m_Destroyed = true;
					foreach (Component c in g.m_Components) c.m_Destroyed = true;
				}
				s_Objects.RemoveAll(g => g.m_Destroyed);
				s_Behaviours.RemoveAll(b => b.m_Destroyed);
			}
			else if (comp is Transform)
				Debug.LogError("Can't destroy Transform component of '" + comp.name + "'.");
			else if (comp != null)
			{
				MonoBehaviour mb = comp as MonoBehaviour;
				if (mb != null)
				{
					Sleep(mb, true);
					if (mb.m_Awoken) Send(mb, "OnDestroy", null);
					s_Behaviours.Remove(mb);
				}
				if (comp.m_GameObject != null) comp.m_GameObject.m_Components.Remove(comp);
				comp.m_Destroyed = true;
			}
			else obj.m_Destroyed = true;
		}

		static void CollectTree(GameObject go, List<GameObject> tree)
		{
			tree.Add(go);
			foreach (Transform t in go.transform.m_Children) CollectTree(t.gameObject, tree);
		}

		static void DestroyDue()
		{
			while (true)
			{
				double now = Time.s_Time + 1e-6;
				List<KeyValuePair<Object, double>> due = s_PendingDestroys.FindAll(p => p.Value <= now);
				if (due.Count == 0) return;
				s_PendingDestroys.RemoveAll(p => p.Value <= now);
				foreach (KeyValuePair<Object, double> p in due) DestroyNow(p.Key);
			}
		}

		static void RunStarts()
		{
			for (bool again = true; again; )
			{
				again = false;
				foreach (MonoBehaviour mb in s_Behaviours.ToArray())
				{
					if (!mb.m_Alive || mb.m_Started || mb.m_Destroyed) continue;
					mb.m_Started = true;
					again = true;
					MethodInfo m = Method(mb.GetType(), "Start", null);
					IEnumerator routine = m == null ? null : Invoke(mb, m, null) as IEnumerator;
					if (routine != null) mb.StartCoroutine(routine);
				}
			}
		}

		static void Call(string message)
		{
			foreach (MonoBehaviour mb in s_Behaviours.ToArray())
				if (mb.m_Alive && mb.m_Started && !mb.m_Destroyed) Send(mb, message, null);
		}

		internal static void SendToAll(string message, object value)
		{
			foreach (MonoBehaviour mb in s_Behaviours.ToArray())
				if (!mb.m_Destroyed && mb.m_GameObject.m_Live) Send(mb, message, value);
		}

		// ---- messages by reflection

		internal static bool Send(MonoBehaviour mb, string message, object value)
		{
			MethodInfo m = Method(mb.GetType(), message, value);
			if (m == null) return false;
			Invoke(mb, m, value);
			return true;
		}

		static object Invoke(MonoBehaviour mb, MethodInfo m, object value)
		{
			try { return m.Invoke(mb, Args(m, value)); }
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException);
				return null;
			}
		}

		internal static object[] Args(MethodInfo m, object value)
		{
			ParameterInfo[] ps = m.GetParameters();
			if (ps.Length == 0) return null;
			Type t = ps[0].ParameterType;
			return new object[] { value == null && t.IsValueType ? Activator.CreateInstance(t) : value };
		}

		/// <summary>
		/// The script's method of that name (private ones and base classes' too) taking the value,
		/// or else one taking no argument, or one taking a single argument (given its default).
		/// </summary>
		internal static MethodInfo Method(Type type, string name, object value)
		{
			KeyValuePair<Type, string> key = new KeyValuePair<Type, string>(type, name);
			MethodInfo[] found;
			if (!s_Methods.TryGetValue(key, out found))
			{
				List<MethodInfo> list = new List<MethodInfo>();
				for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
					foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length <= 1) list.Add(m);
				s_Methods[key] = found = list.ToArray();
			}
			MethodInfo fallback = null;
			foreach (MethodInfo m in found)
			{
				ParameterInfo[] ps = m.GetParameters();
				if (value == null ? ps.Length == 0 : ps.Length == 1 && ps[0].ParameterType.IsInstanceOfType(value)) return m;
				if (fallback == null && (value == null || ps.Length == 0)) fallback = m;
			}
			return fallback;
		}

		// ---- coroutines

		/// <summary>Runs the coroutine to its next yield and notes what it waits for.</summary>
		internal static void Resume(Coroutine c)
		{
			if (c.m_Done) return;
			if (c.m_Owner.m_Destroyed || !c.m_Owner.m_GameObject.m_Live)
			{
				c.m_Done = true;
				return;
			}
			bool more;
			try { more = c.m_Routine.MoveNext(); }
			catch (Exception e)
			{
				Debug.LogException(e);
				more = false;
			}
			if (!more || c.m_Done)
			{
				Finish(c);
				return;
			}
			object y = c.m_Routine.Current;
			c.m_Frame = Time.frameCount;
			c.m_Tick = s_Tick;
			c.m_WaitOn = null;
			c.m_Wait = Wait.NextFrame;
			if (y is WaitForSeconds)
			{
				c.m_Wait = Wait.Seconds;
				c.m_Until = Time.s_Time + ((WaitForSeconds)y).m_Seconds;
			}
			else if (y is WaitForEndOfFrame) c.m_Wait = Wait.EndOfFrame;
			else if (y is WaitForFixedUpdate) c.m_Wait = Wait.FixedUpdate;
			else if (y is Coroutine || y is WWW || y is AsyncOperation)
			{
				c.m_Wait = Wait.Done;
				c.m_WaitOn = y;
			}
			else if (y is IEnumerator)
			{
				c.m_Wait = Wait.Done;
				c.m_WaitOn = c.m_Owner.StartCoroutine((IEnumerator)y);
			}
		}

		// A coroutine waiting for this one goes on at once.
		static void Finish(Coroutine c)
		{
			c.m_Done = true;
			foreach (Coroutine w in s_Coroutines.ToArray())
				if (!w.m_Done && w.m_Wait == Wait.Done && w.m_WaitOn == (object)c) Resume(w);
		}

		static void ResumeAll(Wait phase)
		{
			int tick = ++s_Tick;
			foreach (Coroutine c in s_Coroutines.ToArray())
			{
				if (c.m_Done || c.m_Tick >= tick) continue;
				bool ready;
				if (phase != Wait.NextFrame) ready = c.m_Wait == phase;
				else if (c.m_Frame >= Time.frameCount) ready = false;
				else if (c.m_Wait == Wait.Seconds) ready = Time.s_Time >= c.m_Until - 1e-6;
				else if (c.m_Wait == Wait.Done) ready = IsDone(c.m_WaitOn);
				else ready = c.m_Wait == Wait.NextFrame;
				if (ready) Resume(c);
			}
		}

		static bool IsDone(object o)
		{
			if (o is Coroutine) return ((Coroutine)o).m_Done;
			if (o is WWW) return ((WWW)o).isDone;
			if (o is AsyncOperation) return ((AsyncOperation)o).isDone;
			return true;
		}
	}
}
