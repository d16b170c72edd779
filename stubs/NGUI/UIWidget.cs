// Stand-in for NGUI's UIWidget: the base of every drawn UI element. It keeps its colour, alpha,
// size, depth and pivot; nothing is drawn.
using UnityEngine;

public class UIWidget : MonoBehaviour
{
	public enum Pivot
	{
		TopLeft,
		Top,
		TopRight,
		Left,
		Center,
		Right,
		BottomLeft,
		Bottom,
		BottomRight,
	}

	[SerializeField] protected Color mColor = Color.white;
	[SerializeField] protected Pivot mPivot = Pivot.Center;
	[SerializeField] protected int mWidth = 100;
	[SerializeField] protected int mHeight = 100;
	[SerializeField] protected int mDepth = 0;

	public Color color
	{
		get { return mColor; }
		set { mColor = value; }
	}

	public float alpha
	{
		get { return mColor.a; }
		set { mColor.a = Mathf.Clamp01(value); }
	}

	/// <summary>The alpha it shows with: its own times its panel's.</summary>
	public float finalAlpha
	{
		get
		{
			UIPanel p = panel;
			return p != null ? mColor.a * p.alpha : mColor.a;
		}
	}

	/// <summary>Shown: enabled, active, and not faded out.</summary>
	public bool isVisible
	{
		get { return enabled && gameObject.activeInHierarchy && finalAlpha > 0.001f; }
	}

	public Pivot pivot
	{
		get { return mPivot; }
		set { mPivot = value; }
	}

	public Vector2 pivotOffset { get { return NGUIMath.GetPivotOffset(mPivot); } }

	public int width
	{
		get { return mWidth; }
		set { mWidth = Mathf.Max(2, value); }
	}

	public int height
	{
		get { return mHeight; }
		set { mHeight = Mathf.Max(2, value); }
	}

	public int depth
	{
		get { return mDepth; }
		set { mDepth = value; }
	}

	/// <summary>The panel it belongs to: the nearest one above it.</summary>
	public UIPanel panel { get { return UIPanel.Find(transform); } }

	public void SetDimensions (int w, int h)
	{
		width = w;
		height = h;
	}
}
