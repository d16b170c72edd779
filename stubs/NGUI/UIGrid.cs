// Stand-in for NGUI's UIGrid and UITable: they lay their children out, the grid in fixed-size
// cells, the table in rows and columns sized by the widgets each child holds.
using System.Collections.Generic;
using UnityEngine;

public class UIGrid : MonoBehaviour
{
	public enum Arrangement
	{
		Horizontal,
		Vertical,
	}

	public enum Sorting
	{
		None,
		Alphabetic,
		Horizontal,
		Vertical,
	}

	public Arrangement arrangement = Arrangement.Horizontal;
	public Sorting sorting = Sorting.None;
	/// <summary>Cells per row (or column); 0 puts all in one line.</summary>
	public int maxPerLine = 0;
	public float cellWidth = 200f;
	public float cellHeight = 200f;
	public bool hideInactive = true;
	/// <summary>Set to lay the children out on the next Update.</summary>
	public bool repositionNow = false;

	bool mStarted = false;

	/// <summary>The children to place (active ones only when hideInactive), in the order asked for.</summary>
	static internal List<Transform> GetChildList (Transform trans, bool hideInactive, Sorting sorting)
	{
		List<Transform> list = new List<Transform>();
		for (int i = 0; i < trans.childCount; ++i)
		{
			Transform t = trans.GetChild(i);
			if (t != null && (!hideInactive || NGUITools.GetActive(t.gameObject))) list.Add(t);
		}
		if (sorting == Sorting.Alphabetic) list.Sort((a, b) => string.CompareOrdinal(a.name, b.name));
		else if (sorting == Sorting.Horizontal) list.Sort((a, b) => a.localPosition.x.CompareTo(b.localPosition.x));
		else if (sorting == Sorting.Vertical) list.Sort((a, b) => b.localPosition.y.CompareTo(a.localPosition.y));
		return list;
	}

	void Start ()
	{
		mStarted = true;
		Reposition();
	}

	void Update ()
	{
		if (repositionNow)
		{
			repositionNow = false;
			Reposition();
		}
	}

	/// <summary>
	/// Places each child in its cell: left to right and top down from this object's origin
	/// (columns first for Vertical), keeping each child's z. Before Start it waits for Start.
	/// </summary>
	public void Reposition ()
	{
		if (!mStarted)
		{
			repositionNow = true;
			return;
		}
		List<Transform> list = UIGrid.GetChildList(transform, hideInactive, sorting);
		int x = 0;
		int y = 0;
		foreach (Transform t in list)
		{
			float depth = t.localPosition.z;
			t.localPosition = (arrangement == Arrangement.Horizontal) ?
				new Vector3(cellWidth * x, -cellHeight * y, depth) :
				new Vector3(cellWidth * y, -cellHeight * x, depth);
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
	public enum Direction
	{
		Down,
		Up,
	}

	/// <summary>Children per row; 0 puts all in one row.</summary>
	public int columns = 0;
	public Direction direction = Direction.Down;
	public UIGrid.Sorting sorting = UIGrid.Sorting.None;
	public bool hideInactive = true;
	public Vector2 padding = Vector2.zero;
	public bool repositionNow = false;

	bool mStarted = false;

	void Start ()
	{
		mStarted = true;
		Reposition();
	}

	void Update ()
	{
		if (repositionNow)
		{
			repositionNow = false;
			Reposition();
		}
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
	/// Places the children in rows of "columns", each column as wide as its widest child and each
	/// row as tall as its tallest, with padding round every child. Before Start it waits for Start.
	/// </summary>
	public void Reposition ()
	{
		if (!mStarted)
		{
			repositionNow = true;
			return;
		}
		List<Transform> children = UIGrid.GetChildList(transform, hideInactive, sorting);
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
			if (direction == Direction.Down)
			{
				pos.y = -yOffset - bh * 0.5f - cy;
				pos.y += (bh - bc.yMax + bc.yMin) * 0.5f - padding.y;
			}
			else
			{
				pos.y = yOffset + bh * 0.5f - cy;
				pos.y -= (bh - bc.yMax + bc.yMin) * 0.5f - padding.y;
			}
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
