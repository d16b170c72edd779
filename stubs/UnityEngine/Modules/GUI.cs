// Stand-in for UnityEngine's immediate-mode GUI: GUI, GUILayout and their styles. Nothing is drawn.
// A host presses a control by its label for one frame (GUI.Press, the stand-in's own): the first
// button of that label in the frame's GUI pass answers true once, a toggle flips. Otherwise buttons
// answer false, and toggles, fields and sliders hand back the value they were given. Styles and the
// skin keep what is set on them.
namespace UnityEngine
{
	public enum TextAnchor { UpperLeft = 0, MiddleCenter = 4 }

	public enum FontStyle { Normal = 0, Bold = 1, BoldAndItalic = 3 }

	public class RectOffset
	{
		public int left, right, top, bottom;

		public RectOffset() { }
		public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
	}

	public class GUIStyleState
	{
		public Color textColor = Color.black;
	}

	public class GUIStyle
	{
		public GUIStyleState normal = new GUIStyleState(), active = new GUIStyleState(), focused = new GUIStyleState(), hover = new GUIStyleState();
		public GUIStyleState onNormal = new GUIStyleState(), onActive = new GUIStyleState(), onFocused = new GUIStyleState(), onHover = new GUIStyleState();
		public RectOffset margin = new RectOffset(), padding = new RectOffset(), overflow = new RectOffset(), border = new RectOffset();
		public int fontSize;
		public FontStyle fontStyle;
		public TextAnchor alignment;
		public bool wordWrap;
		public float fixedWidth, fixedHeight;
	}

	public class GUISkin : Object
	{
		public GUIStyle label = new GUIStyle(), button = new GUIStyle(), toggle = new GUIStyle();
		public GUIStyle textField = new GUIStyle(), textArea = new GUIStyle();
		public GUIStyle horizontalSlider = new GUIStyle(), horizontalSliderThumb = new GUIStyle(), verticalSlider = new GUIStyle();
		public GUIStyle horizontalScrollbar = new GUIStyle(), horizontalScrollbarThumb = new GUIStyle();
		public GUIStyle verticalScrollbar = new GUIStyle(), verticalScrollbarThumb = new GUIStyle();
	}

	public static class GUI
	{
		public delegate void WindowFunction(int id);

		static GUISkin s_Skin;
		static string s_Pressed;

		/// <summary>Setting null goes back to the default skin, as in Unity.</summary>
		public static GUISkin skin
		{
			get { return s_Skin ?? (s_Skin = new GUISkin()); }
			set { s_Skin = value; }
		}

		public static Color color = Color.white;
		public static Color backgroundColor = Color.white;
		public static bool enabled = true;

		/// <summary>Back to the default skin and colours.</summary>
		internal static void Reset()
		{
			s_Skin = null;
			color = backgroundColor = Color.white;
			enabled = true;
			s_Pressed = null;
		}

		/// <summary>The stand-in's own, not Unity API: the next frame's GUI pass presses the first control with this label.</summary>
		public static void Press(string text) { s_Pressed = text; }

		/// <summary>Whether the control of this label takes the press; it is taken once.</summary>
		internal static bool Pressed(string text)
		{
			if (s_Pressed == null || s_Pressed != text) return false;
			s_Pressed = null;
			return true;
		}

		/// <summary>A press no control took ends with the frame's GUI pass.</summary>
		internal static void EndPass() { s_Pressed = null; }

		public static bool Button(Rect position, string text) { return Pressed(text); }
		public static void Label(Rect position, string text, GUIStyle style) { }

		/// <summary>Runs the window's contents once, as a GUI pass would.</summary>
		public static Rect Window(int id, Rect clientRect, WindowFunction func, string text)
		{
			func(id);
			return clientRect;
		}

		public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect, bool alwaysShowHorizontal, bool alwaysShowVertical)
		{
			return scrollPosition;
		}

		public static void EndScrollView() { }
	}

	public sealed class GUILayoutOption
	{
		internal GUILayoutOption() { }
	}

	public static class GUILayout
	{
		static readonly GUILayoutOption s_Option = new GUILayoutOption();

		public static GUILayoutOption Width(float width) { return s_Option; }
		public static GUILayoutOption Height(float height) { return s_Option; }
		public static GUILayoutOption MinWidth(float minWidth) { return s_Option; }
		public static GUILayoutOption MinHeight(float minHeight) { return s_Option; }
		public static GUILayoutOption MaxWidth(float maxWidth) { return s_Option; }
		public static GUILayoutOption MaxHeight(float maxHeight) { return s_Option; }
		public static GUILayoutOption ExpandWidth(bool expand) { return s_Option; }
		public static GUILayoutOption ExpandHeight(bool expand) { return s_Option; }

		public static void BeginArea(Rect screenRect) { }
		public static void EndArea() { }
		public static void BeginHorizontal(params GUILayoutOption[] options) { }
		public static void EndHorizontal() { }
		public static void BeginVertical(params GUILayoutOption[] options) { }
		public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) { return scrollPosition; }
		public static void EndScrollView() { }

		public static void Label(string text, params GUILayoutOption[] options) { }
		public static void Box(string text, params GUILayoutOption[] options) { }
		public static bool Button(string text, params GUILayoutOption[] options) { return GUI.Pressed(text); }
		public static bool Toggle(bool value, string text, params GUILayoutOption[] options) { return GUI.Pressed(text) ? !value : value; }
		public static string TextField(string text, params GUILayoutOption[] options) { return text; }
		public static string TextArea(string text, params GUILayoutOption[] options) { return text; }
		public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options) { return value; }
	}
}
