// Stand-in for NGUI's UIPanel: the container of widgets, with its alpha and clip region.
// Nothing is drawn or clipped; the region is kept for the scroll views that move within it.
using UnityEngine;

public class UIPanel : MonoBehaviour
{
	[SerializeField] float mAlpha = 1f;
	[SerializeField] Vector4 mClipRange;
	[SerializeField] Vector2 mClipOffset;

	public float alpha
	{
		get { return mAlpha; }
		set { mAlpha = Mathf.Clamp01(value); }
	}

	/// <summary>The clip area: centre (x, y) and size (z, w) in the panel's space; a zero size means none.</summary>
	public Vector4 baseClipRegion
	{
		get { return mClipRange; }
		set { mClipRange = value; }
	}

	/// <summary>How far a scroll view has moved the clip area from its base.</summary>
	public Vector2 clipOffset
	{
		get { return mClipOffset; }
		set { mClipOffset = value; }
	}

	/// <summary>The area seen, moved by the clip offset. Unclipped, it is the whole screen in UI units.</summary>
	public Vector4 finalClipRegion
	{
		get
		{
			Vector2 size = new Vector2(mClipRange.z, mClipRange.w);
			if (size.x <= 0f || size.y <= 0f)
			{
				UIRoot root = NGUITools.FindInParents<UIRoot>(gameObject);
				float h = root != null ? root.activeHeight : Screen.height;
				size = new Vector2(h * Screen.width / Mathf.Max(1, Screen.height), h);
			}
			return new Vector4(mClipRange.x + mClipOffset.x, mClipRange.y + mClipOffset.y, size.x, size.y);
		}
	}

	/// <summary>The panel the transform is in: its own, or the nearest above it.</summary>
	static public UIPanel Find (Transform trans)
	{
		return NGUITools.FindInParents<UIPanel>(trans);
	}
}
