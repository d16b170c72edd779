// Stand-in for UnityEngine's Input, Touch and their enums. Input is state that the start or a test
// sets with the stand-in's own setters (SetTouches, SetKey); EngineLoop turns a
// key press into the GetKeyDown of the next frame. Touches given by SetTouches hold for the next
// frame; after it, ended ones go and the rest become Stationary. There is no mouse, joystick or
// orientation sensor: their buttons stay up, axes and acceleration at zero, the orientation Unknown.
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
		Unknown = 0,
		LandscapeLeft = 3,
		LandscapeRight = 4,
	}

	public enum KeyCode
	{
		Backspace = 8,
		Escape = 27,
		Space = 32,
		A = 97,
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
		// Keys held, and those pressed for this frame and for the next.
		static HashSet<KeyCode> s_Held = new HashSet<KeyCode>(), s_Down = new HashSet<KeyCode>(), s_NextDown = new HashSet<KeyCode>();
		static Touch[] s_Touches = new Touch[0];
		static Touch[] s_NextTouches;

		public static Vector3 mousePosition { get { return Vector3.zero; } }

		public static Vector3 acceleration { get { return Vector3.zero; } }

		public static DeviceOrientation deviceOrientation { get { return DeviceOrientation.Unknown; } }

		public static bool GetKeyDown(KeyCode key) { return s_Down.Contains(key); }

		public static bool GetMouseButton(int button) { return false; }
		public static bool GetMouseButtonDown(int button) { return false; }
		public static bool GetMouseButtonUp(int button) { return false; }

		public static bool GetButton(string buttonName) { return false; }

		public static float GetAxisRaw(string axisName) { return 0f; }

		public static Touch[] touches { get { return (Touch[])s_Touches.Clone(); } }

		public static int touchCount { get { return s_Touches.Length; } }

		// ---- the stand-in's own setters

		/// <summary>The touches of the next frame.</summary>
		public static void SetTouches(params Touch[] touches) { s_NextTouches = (Touch[])touches.Clone(); }

		/// <summary>Presses or releases a key; a press shows in GetKeyDown the next frame.</summary>
		public static void SetKey(KeyCode key, bool down)
		{
			if (!down) s_Held.Remove(key);
			else if (s_Held.Add(key)) s_NextDown.Add(key);
		}


		internal static void BeginFrame(float step)
		{
			s_Down = s_NextDown;
			s_NextDown = new HashSet<KeyCode>();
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
			s_Held.Clear();
			s_Down.Clear();
			s_NextDown.Clear();
			s_Touches = new Touch[0];
			s_NextTouches = null;
		}
	}
}
