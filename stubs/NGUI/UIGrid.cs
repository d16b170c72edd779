// Stand-in for NGUI's UIGrid and UITable: they lay their active children out at Start and on each
// Reposition, the grid in fixed-size cells, the table in rows and columns sized by the widgets each
// child holds.
using System.Collections.Generic;
using UnityEngine;

public class UIGrid : MonoBehaviour
{
	/// <summary>Cells per row; 0 puts all in one row.</summary>
	public int maxPerLine = 0;
	public float cellWidth = 200f;
	public float cellHeight = 200f;

	bool mStarted = false;

	/// <summary>The active children, in order.</summary>
	static internal List<Transform> GetChildList (Transform trans)
	{
		List<Transform> list = new List<Transform>();
		for (int i = 0; i < trans.childCount; ++i)
		{
			Transform t = trans.GetChild(i);
			if (NGUITools.GetActive(t.gameObject)) list.Add(t);
		}
		return list;
	}

	void Start ()
	{
		mStarted = true;
		Reposition();
	}

	/// <summary>
	/// Places each child in its cell, left to right and top down from this object's origin, keeping
	/// each child's z. Before Start it does nothing: Start lays the children out.
	/// </summary>
	public void Reposition ()
	{
		if (!mStarted) return;
		int x = 0;
		int y = 0;
		foreach (Transform t in GetChildList(transform))
		{
			t.localPosition = new Vector3(cellWidth * x, -cellHeight * y, t.localPosition.z);
			if (++x >= maxPerLine && maxPerLine > 0)
			{
				x = 0;
				++y;
			}
		}
	}
}

public class UITable : MonoBehaviour
{
	/// <summary>Children per row; 0 puts all in one row.</summary>
	public int columns = 0;
	public Vector2 padding = Vector2.zero;

	bool mStarted = false;

	void Start ()
	{
		mStarted = true;
		Reposition();
	}

	struct Box
	{
		public float xMin, yMin, xMax, yMax;
		public void Add (Box b)
		{
			xMin = Mathf.Min(xMin, b.xMin); yMin = Mathf.Min(yMin, b.yMin);
			xMax = Mathf.Max(xMax, b.xMax); yMax = Mathf.Max(yMax, b.yMax);
		}
	}

	/// <summary>
	/// Places the children top down in rows of "columns", each column as wide as its widest child
	/// and each row as tall as its tallest, with padding round every child. Before Start it does
	/// nothing: Start lays the children out.
	/// </summary>
	public void Reposition ()
	{
		if (!mStarted) return;
		List<Transform> children = UIGrid.GetChildList(transform);
		int count = children.Count;
		int cols = columns > 0 ? count / columns + 1 : 1;
		int rows = columns > 0 ? columns : count;
		Box[] boxes = new Box[count];
		Box[] boxRows = new Box[rows];
		Box[] boxCols = new Box[cols];

		int x = 0;
		int y = 0;
		for (int i = 0; i < count; ++i)
		{
			Transform t = children[i];
			Bounds bd = NGUIMath.CalculateRelativeWidgetBounds(t, t);
			Vector3 scale = t.localScale;
			Box b = new Box();
			b.xMin = bd.min.x * scale.x; b.yMin = bd.min.y * scale.y;
			b.xMax = bd.max.x * scale.x; b.yMax = bd.max.y * scale.y;
			boxes[i] = b;
			boxRows[x].Add(b);
			boxCols[y].Add(b);
			if (++x >= columns && columns > 0)
			{
				x = 0;
				++y;
			}
		}

		float xOffset = 0f;
		float yOffset = 0f;
		x = 0;
		y = 0;
		for (int i = 0; i < count; ++i)
		{
			Transform t = children[i];
			Box b = boxes[i];
			Box br = boxRows[x];
			Box bc = boxCols[y];
			float bw = b.xMax - b.xMin, bh = b.yMax - b.yMin;
			float cx = (b.xMin + b.xMax) * 0.5f, cy = (b.yMin + b.yMax) * 0.5f;

			Vector3 pos = t.localPosition;
			pos.x = xOffset + bw * 0.5f - cx;
			pos.x += b.xMin - br.xMin + padding.x;
			pos.y = -yOffset - bh * 0.5f - cy;
			pos.y += (bh - bc.yMax + bc.yMin) * 0.5f - padding.y;
			xOffset += br.xMax - br.xMin + padding.x * 2f;
			t.localPosition = pos;

			if (++x >= columns && columns > 0)
			{
				x = 0;
				++y;
				xOffset = 0f;
				yOffset += bc.yMax - bc.yMin + padding.y * 2f;
			}
		}
	}
}
