// Stand-in for NGUI's NGUITools, NGUIMath, NGUIText and RealTime: the helpers the game calls,
// working on the stand-in engine's objects. Nothing is drawn and no sound is played.
using UnityEngine;

static public class NGUITools
{
	/// <summary>Instantiates the prefab under the parent, at the parent's origin and layer.</summary>
	static public GameObject AddChild (GameObject parent, GameObject prefab)
	{
		GameObject go = Object.Instantiate(prefab) as GameObject;
		if (go != null && parent != null)
		{
			Transform t = go.transform;
			t.parent = parent.transform;
			t.localPosition = Vector3.zero;
			t.localRotation = Quaternion.identity;
			t.localScale = Vector3.one;
			go.layer = parent.layer;
		}
		return go;
	}

	static public void SetActive (GameObject go, bool state)
	{
		if (go != null) go.SetActive(state);
	}

	static public bool GetActive (GameObject go)
	{
		return go != null && go.activeInHierarchy;
	}

	static public bool GetActive (Behaviour mb)
	{
		return mb != null && mb.enabled && mb.gameObject.activeInHierarchy;
	}

	static public T FindInParents<T> (GameObject go) where T : Component
	{
		return go != null ? FindInParents<T>(go.transform) : null;
	}

	static public T FindInParents<T> (Transform trans) where T : Component
	{
		for (Transform t = trans; t != null; t = t.parent)
		{
			T comp = t.GetComponent<T>();
			if (comp != null) return comp;
		}
		return null;
	}

	/// <summary>The camera that draws the given layer: the main camera first, then any other.</summary>
	static public Camera FindCameraForLayer (int layer)
	{
		int layerMask = 1 << layer;
		Camera cam = Camera.main;
		if (cam != null && (cam.cullingMask & layerMask) != 0) return cam;
		foreach (Camera c in Camera.allCameras)
			if (c != null && (c.cullingMask & layerMask) != 0) return c;
		return null;
	}

	/// <summary>Gives the object a trigger box collider (replacing any other collider) sized to its widgets.</summary>
	static public BoxCollider AddWidgetCollider (GameObject go)
	{
		if (go == null) return null;
		Collider col = go.GetComponent<Collider>();
		BoxCollider box = col as BoxCollider;
		if (box == null)
		{
			if (col != null) Object.DestroyImmediate(col);
			box = go.AddComponent<BoxCollider>();
			box.isTrigger = true;
		}
		Bounds b = NGUIMath.CalculateRelativeWidgetBounds(go.transform, go.transform);
		box.center = b.center;
		box.size = new Vector3(b.size.x, b.size.y, 0f);
		return box;
	}
}

static public class NGUIMath
{
	/// <summary>Where the pivot lies on the widget, 0..1 from the left and from the bottom.</summary>
	static public Vector2 GetPivotOffset (UIWidget.Pivot pv)
	{
		Vector2 v = Vector2.zero;
		if (pv == UIWidget.Pivot.Top || pv == UIWidget.Pivot.Center || pv == UIWidget.Pivot.Bottom) v.x = 0.5f;
		else if (pv == UIWidget.Pivot.TopRight || pv == UIWidget.Pivot.Right || pv == UIWidget.Pivot.BottomRight) v.x = 1f;
		if (pv == UIWidget.Pivot.Left || pv == UIWidget.Pivot.Center || pv == UIWidget.Pivot.Right) v.y = 0.5f;
		else if (pv == UIWidget.Pivot.TopLeft || pv == UIWidget.Pivot.Top || pv == UIWidget.Pivot.TopRight) v.y = 1f;
		return v;
	}

	/// <summary>
	/// The box around the enabled widgets under content, in relativeTo's local space. No widgets
	/// give an empty box at the origin.
	/// </summary>
	static public Bounds CalculateRelativeWidgetBounds (Transform relativeTo, Transform content)
	{
		Vector3 min = Vector3.zero, max = Vector3.zero;
		bool found = false;
		if (content != null && relativeTo != null)
		{
			foreach (UIWidget w in content.GetComponentsInChildren<UIWidget>())
			{
				if (!w.enabled) continue;
				Vector2 po = w.pivotOffset;
				float x0 = -po.x * w.width, y0 = -po.y * w.height;
				for (int i = 0; i < 4; ++i)
				{
					Vector3 c = new Vector3((i & 1) == 0 ? x0 : x0 + w.width, (i & 2) == 0 ? y0 : y0 + w.height, 0f);
					c = relativeTo.InverseTransformPoint(w.transform.TransformPoint(c));
					if (!found) { min = c; max = c; found = true; }
					else
					{
						min = new Vector3(Mathf.Min(min.x, c.x), Mathf.Min(min.y, c.y), Mathf.Min(min.z, c.z));
						max = new Vector3(Mathf.Max(max.x, c.x), Mathf.Max(max.y, c.y), Mathf.Max(max.z, c.z));
					}
				}
			}
		}
		return new Bounds((min + max) * 0.5f, max - min);
	}

	/// <summary>How far a spring of the given strength closes the gap in deltaTime seconds (0..1).</summary>
	static public float SpringLerp (float strength, float deltaTime)
	{
		if (deltaTime > 1f) deltaTime = 1f;
		int ms = Mathf.RoundToInt(deltaTime * 1000f);
		deltaTime = 0.001f * strength;
		float cumulative = 0f;
		for (int i = 0; i < ms; ++i) cumulative = Mathf.Lerp(cumulative, 1f, deltaTime);
		return cumulative;
	}

	static public Vector3 SpringLerp (Vector3 from, Vector3 to, float strength, float deltaTime)
	{
		return Vector3.Lerp(from, to, SpringLerp(strength, deltaTime));
	}
}

static public class NGUIText
{
	public enum Alignment
	{
		Automatic,
		Left,
		Center,
		Right,
		Justified,
	}
}

/// <summary>
/// Time that ignores Time.timeScale: the real time a frame takes, one step of the stand-in engine.
/// </summary>
static public class RealTime
{
	static public float deltaTime { get { return Mathf.Clamp01(EngineLoop.Step); } }
}
