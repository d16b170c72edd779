// Stand-in for UnityEngine's Input, Touch and their enums. Input is state that the start or a test
// sets with the stand-in's own setters (SetTouches, SetMouse, SetKey, SetButton, SetAxis,
// SetAcceleration, SetDeviceOrientation); EngineLoop turns presses and releases into the Down and
// Up of the next frame. Touches given by SetTouches hold for the next frame; after it, ended ones
// go and the rest become Stationary.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum TouchPhase
	{
		Began,
		Moved,
		Stationary,
		Ended,
		Canceled,
	}

	public enum DeviceOrientation
	{
		Unknown,
		Portrait,
		PortraitUpsideDown,
		LandscapeLeft,
		LandscapeRight,
		FaceUp,
		FaceDown,
	}

	public enum KeyCode
	{
		None = 0,
		Backspace = 8,
		Escape = 27,
		Space = 32,
		A = 97,
		F = 102,
		P = 112,
		Q = 113,
		S = 115,
		W = 119,
		F12 = 293,
	}

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 deltaPosition { get; set; }
		public float deltaTime { get; set; }
		public int tapCount { get; set; }
		public TouchPhase phase { get; set; }
	}

	public sealed class Input
	{
		// Held state with the presses and releases waiting for the next frame.
		sealed class Presses<T>
		{
			HashSet<T> m_Held = new HashSet<T>(), m_NextDown = new HashSet<T>(), m_NextUp = new HashSet<T>();
			HashSet<T> m_Down = new HashSet<T>(), m_Up = new HashSet<T>();

			public void Set(T key, bool down)
			{
				if (down ? m_Held.Add(key) : m_Held.Remove(key)) (down ? m_NextDown : m_NextUp).Add(key);
			}

			public void BeginFrame()
			{
				m_Down = m_NextDown;
				m_Up = m_NextUp;
				m_NextDown = new HashSet<T>();
				m_NextUp = new HashSet<T>();
			}

			public bool Held(T key) { return m_Held.Contains(key) || m_Down.Contains(key); }
			public bool Down(T key) { return m_Down.Contains(key); }
			public bool Up(T key) { return m_Up.Contains(key); }
		}

		static Presses<KeyCode> s_Keys = new Presses<KeyCode>();
		static Presses<int> s_Mouse = new Presses<int>();
		static Presses<string> s_Buttons = new Presses<string>();
		static Dictionary<string, float> s_Axes = new Dictionary<string, float>();
		static Touch[] s_Touches = new Touch[0];
		static Touch[] s_NextTouches;

		public static Vector3 mousePosition { get; private set; }

		public static Vector3 acceleration { get; private set; }

		public static DeviceOrientation deviceOrientation { get; private set; }

		public static bool GetKey(KeyCode key) { return s_Keys.Held(key); }
		public static bool GetKeyDown(KeyCode key) { return s_Keys.Down(key); }
		public static bool GetKeyUp(KeyCode key) { return s_Keys.Up(key); }

		public static bool GetMouseButton(int button) { return s_Mouse.Held(button); }
		public static bool GetMouseButtonDown(int button) { return s_Mouse.Down(button); }
		public static bool GetMouseButtonUp(int button) { return s_Mouse.Up(button); }

		public static bool GetButton(string buttonName) { return s_Buttons.Held(buttonName); }
		public static bool GetButtonDown(string buttonName) { return s_Buttons.Down(buttonName); }
		public static bool GetButtonUp(string buttonName) { return s_Buttons.Up(buttonName); }

		public static float GetAxis(string axisName)
		{
			float v;
			return s_Axes.TryGetValue(axisName, out v) ? v : 0f;
		}

		public static float GetAxisRaw(string axisName) { return GetAxis(axisName); }

		public static Touch[] touches { get { return (Touch[])s_Touches.Clone(); } }

		public static int touchCount { get { return s_Touches.Length; } }

		public static Touch GetTouch(int index) { return s_Touches[index]; }

		// ---- the stand-in's own setters

		/// <summary>The touches of the next frame.</summary>
		public static void SetTouches(params Touch[] touches) { s_NextTouches = (Touch[])touches.Clone(); }

		/// <summary>Moves the mouse; a button 0..2 is pressed or released with it (a negative button only moves).</summary>
		public static void SetMouse(Vector3 position, int button, bool down)
		{
			mousePosition = position;
			if (button >= 0) s_Mouse.Set(button, down);
		}

		public static void SetKey(KeyCode key, bool down) { s_Keys.Set(key, down); }

		public static void SetButton(string buttonName, bool down) { s_Buttons.Set(buttonName, down); }

		public static void SetAxis(string axisName, float value) { s_Axes[axisName] = value; }

		public static void SetAcceleration(Vector3 value) { acceleration = value; }

		public static void SetDeviceOrientation(DeviceOrientation value) { deviceOrientation = value; }

		internal static void BeginFrame(float step)
		{
			s_Keys.BeginFrame();
			s_Mouse.BeginFrame();
			s_Buttons.BeginFrame();
			if (s_NextTouches != null)
			{
				s_Touches = s_NextTouches;
				s_NextTouches = null;
				return;
			}
			List<Touch> still = new List<Touch>();
			foreach (Touch t in s_Touches)
			{
				if (t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled) continue;
				Touch s = t;
				s.phase = TouchPhase.Stationary;
				s.deltaPosition = Vector2.zero;
				s.deltaTime = step;
				still.Add(s);
			}
			s_Touches = still.ToArray();
		}

		internal static void Reset()
		{
			s_Keys = new Presses<KeyCode>();
			s_Mouse = new Presses<int>();
			s_Buttons = new Presses<string>();
			s_Axes.Clear();
			s_Touches = new Touch[0];
			s_NextTouches = null;
			mousePosition = Vector3.zero;
			acceleration = Vector3.zero;
			deviceOrientation = DeviceOrientation.Unknown;
		}
	}
}
