// Stand-in for NGUI's UIAnchor and UIStretch: they pin an object to a side of the screen and
// stretch a widget to the screen, measured in the units of the UIRoot above them.
using UnityEngine;

public class UIAnchor : MonoBehaviour
{
	public enum Side
	{
		BottomLeft,
		Left,
		TopLeft,
		Top,
		TopRight,
		Right,
		BottomRight,
		Bottom,
		Center,
	}

	public Side side = Side.Center;
	public bool runOnlyOnce = true;
	/// <summary>Offset as a share of the screen's width and height.</summary>
	public Vector2 relativeOffset = Vector2.zero;
	/// <summary>Offset in screen pixels.</summary>
	public Vector2 pixelOffset = Vector2.zero;

	/// <summary>Moves the object to its side of the screen, then (runOnlyOnce) turns itself off.</summary>
	void Update ()
	{
		UIRoot root = NGUITools.FindInParents<UIRoot>(gameObject);
		float sh = Mathf.Max(1, Screen.height);
		float h = root != null ? root.activeHeight : sh;
		float w = h * Screen.width / sh;
		float unitsPerPixel = h / sh;

		Vector2 v = Vector2.zero;
		if (side == Side.BottomLeft || side == Side.Left || side == Side.TopLeft) v.x = -0.5f * w;
		else if (side == Side.BottomRight || side == Side.Right || side == Side.TopRight) v.x = 0.5f * w;
		if (side == Side.TopLeft || side == Side.Top || side == Side.TopRight) v.y = 0.5f * h;
		else if (side == Side.BottomLeft || side == Side.Bottom || side == Side.BottomRight) v.y = -0.5f * h;
		v.x += relativeOffset.x * w + pixelOffset.x * unitsPerPixel;
		v.y += relativeOffset.y * h + pixelOffset.y * unitsPerPixel;

		Transform parent = transform.parent;
		Vector3 pos = new Vector3(v.x, v.y, 0f);
		if (root != null) pos = root.transform.TransformPoint(pos);
		else if (parent != null) pos = parent.TransformPoint(pos);
		if (parent != null) pos = parent.InverseTransformPoint(pos);
		pos.z = transform.localPosition.z;
		transform.localPosition = pos;

		if (runOnlyOnce) enabled = false;
	}
}

public class UIStretch : MonoBehaviour
{
	public enum Style
	{
		None,
		Horizontal,
		Vertical,
		Both,
	}

	public Camera uiCamera = null;
	public Style style = Style.None;
	public bool runOnlyOnce = true;
	public Vector2 relativeSize = Vector2.one;

	/// <summary>Sizes the widget on this object to a share of the screen, then (runOnlyOnce) turns itself off.</summary>
	void Update ()
	{
		UIWidget widget = GetComponent<UIWidget>();
		if (style != Style.None && widget != null)
		{
			UIRoot root = NGUITools.FindInParents<UIRoot>(gameObject);
			float sh = Mathf.Max(1, Screen.height);
			float h = root != null ? root.activeHeight : sh;
			float w = h * Screen.width / sh;
			if (style == Style.Horizontal || style == Style.Both) widget.width = Mathf.RoundToInt(w * relativeSize.x);
			if (style == Style.Vertical || style == Style.Both) widget.height = Mathf.RoundToInt(h * relativeSize.y);
		}
		if (runOnlyOnce) enabled = false;
	}
}
