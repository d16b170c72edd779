// Stand-in for UnityEngine's legacy screen elements: GUIElement, GUIText, GUITexture and Font.
// They keep their settings and draw nothing. A GUITexture's screen rect is worked out as Unity
// lays it out: the transform gives the centre (in viewport units) and the scaled size, and the
// pixel inset adds to both.
namespace UnityEngine
{
	public enum TextAlignment { Left, Center }

	public class Font : Object { }

	public class GUIElement : Behaviour { }

	public class GUIText : GUIElement
	{
		Material m_Material;

		public string text = "";
		public Font font;
		public int fontSize;
		public FontStyle fontStyle;
		public TextAlignment alignment;
		public TextAnchor anchor;

		/// <summary>The font material, made on first use.</summary>
		public Material material
		{
			get { return m_Material ?? (m_Material = new Material((Shader)null)); }
		}
	}

	public class GUITexture : GUIElement
	{
		public Texture texture;
		public Color color = new Color(0.5f, 0.5f, 0.5f, 0.5f);
		public Rect pixelInset;

		public Rect GetScreenRect()
		{
			float sw = Screen.width, sh = Screen.height;
			Vector3 pos = transform.position, scale = transform.localScale;
			float w = scale.x * sw, h = scale.y * sh;
			return new Rect(pos.x * sw - w * 0.5f + pixelInset.x, pos.y * sh - h * 0.5f + pixelInset.y, w + pixelInset.width, h + pixelInset.height);
		}

		public bool HitTest(Vector3 screenPosition) { return GetScreenRect().Contains(screenPosition); }
	}
}
