// Stand-in for NGUI's UIScrollView, SpringPanel, UICenterOnChild and UICenterOnClick: a panel
// whose content moves within the panel's clip area, springing over frames to centre a child.
using UnityEngine;

[RequireComponent(typeof(UIPanel))]
public class UIScrollView : MonoBehaviour
{
	public enum Movement
	{
		Horizontal,
		Vertical,
		Unrestricted,
	}

	public Movement movement = Movement.Horizontal;
	/// <summary>Which corner of the content ResetPosition lines up with the panel's.</summary>
	public UIWidget.Pivot contentPivot = UIWidget.Pivot.TopLeft;

	public UIPanel panel { get { return GetComponent<UIPanel>(); } }

	public bool canMoveHorizontally { get { return movement == Movement.Horizontal || movement == Movement.Unrestricted; } }
	public bool canMoveVertically { get { return movement == Movement.Vertical || movement == Movement.Unrestricted; } }

	/// <summary>The box round the content's widgets, in the panel's space.</summary>
	public Bounds bounds { get { return NGUIMath.CalculateRelativeWidgetBounds(transform, transform); } }

	/// <summary>Moves the content by the offset, keeping the clip area where it was on screen.</summary>
	public void MoveRelative (Vector3 relative)
	{
		transform.localPosition += relative;
		UIPanel p = panel;
		Vector2 co = p.clipOffset;
		co.x -= relative.x;
		co.y -= relative.y;
		p.clipOffset = co;
	}

	/// <summary>Scrolls back so the content's contentPivot corner meets the same corner of the clip area.</summary>
	public void ResetPosition ()
	{
		if (!NGUITools.GetActive(this)) return;
		SpringPanel sp = GetComponent<SpringPanel>();
		if (sp != null) sp.enabled = false;

		Bounds b = bounds;
		if (b.min.x == b.max.x || b.min.y == b.max.y) return;
		Vector2 pv = NGUIMath.GetPivotOffset(contentPivot);
		UIPanel p = panel;
		Vector4 clip = p.finalClipRegion;
		float hx = clip.z * 0.5f;
		float hy = clip.w * 0.5f;
		float ox = Mathf.Lerp(b.min.x + hx, b.max.x - hx, pv.x);
		float oy = Mathf.Lerp(b.max.y - hy, b.min.y + hy, 1f - pv.y);

		Vector3 pos = transform.localPosition;
		if (canMoveHorizontally) { pos.x += clip.x - ox; clip.x = ox; }
		if (canMoveVertically) { pos.y += clip.y - oy; clip.y = oy; }
		transform.localPosition = pos;
		Vector4 cr = p.baseClipRegion;
		p.clipOffset = new Vector2(clip.x - cr.x, clip.y - cr.y);
	}
}

/// <summary>Moves a panel's content towards a target position over frames, like a spring.</summary>
public class SpringPanel : MonoBehaviour
{
	public delegate void OnFinished ();

	public Vector3 target = Vector3.zero;
	public float strength = 10f;
	public OnFinished onFinished;

	void Update ()
	{
		float delta = RealTime.deltaTime;
		bool trigger = false;
		Vector3 before = transform.localPosition;
		Vector3 after = NGUIMath.SpringLerp(before, target, strength, delta);

		if ((after - target).sqrMagnitude < 0.01f)
		{
			after = target;
			enabled = false;
			trigger = true;
		}
		transform.localPosition = after;

		UIPanel p = GetComponent<UIPanel>();
		if (p != null)
		{
			Vector3 offset = after - before;
			Vector2 cr = p.clipOffset;
			cr.x -= offset.x;
			cr.y -= offset.y;
			p.clipOffset = cr;
		}

		if (trigger && onFinished != null) onFinished();
	}

	static public SpringPanel Begin (GameObject go, Vector3 pos, float strength)
	{
		SpringPanel sp = go.GetComponent<SpringPanel>();
		if (sp == null) sp = go.AddComponent<SpringPanel>();
		sp.target = pos;
		sp.strength = strength;
		sp.onFinished = null;
		sp.enabled = true;
		return sp;
	}
}

/// <summary>Centres the scroll view above it on one of this object's children.</summary>
public class UICenterOnChild : MonoBehaviour
{
	public float springStrength = 8f;
	public SpringPanel.OnFinished onFinished;

	GameObject mCenteredObject;

	/// <summary>The child centred last.</summary>
	public GameObject centeredObject { get { return mCenteredObject; } }

	void OnEnable () { Recenter(); }

	/// <summary>Centres on the active child nearest the middle of the panel.</summary>
	public void Recenter ()
	{
		UIScrollView sv = NGUITools.FindInParents<UIScrollView>(gameObject);
		if (sv == null) return;
		UIPanel p = sv.panel;
		Vector4 clip = p.finalClipRegion;
		Vector3 center = new Vector3(clip.x, clip.y, 0f);
		float min = float.MaxValue;
		Transform closest = null;
		for (int i = 0; i < transform.childCount; ++i)
		{
			Transform t = transform.GetChild(i);
			if (!t.gameObject.activeInHierarchy) continue;
			Vector3 cp = p.transform.InverseTransformPoint(t.position);
			cp.z = 0f;
			float sqr = (cp - center).sqrMagnitude;
			if (sqr < min)
			{
				min = sqr;
				closest = t;
			}
		}
		if (closest != null) CenterOn(closest);
	}

	/// <summary>Springs the scroll view so the target comes to the middle of its clip area.</summary>
	public void CenterOn (Transform target)
	{
		UIScrollView sv = NGUITools.FindInParents<UIScrollView>(gameObject);
		if (target == null || sv == null)
		{
			mCenteredObject = null;
			return;
		}
		UIPanel p = sv.panel;
		Transform panelTrans = p.transform;
		mCenteredObject = target.gameObject;

		Vector4 clip = p.finalClipRegion;
		Vector3 localOffset = panelTrans.InverseTransformPoint(target.position) - new Vector3(clip.x, clip.y, 0f);
		if (!sv.canMoveHorizontally) localOffset.x = 0f;
		if (!sv.canMoveVertically) localOffset.y = 0f;
		localOffset.z = 0f;

		SpringPanel.Begin(p.gameObject, panelTrans.localPosition - localOffset, springStrength).onFinished = onFinished;
	}
}

/// <summary>A click on this object centres it in the scroll view (through the UICenterOnChild above it).</summary>
public class UICenterOnClick : MonoBehaviour
{
	void OnClick ()
	{
		UICenterOnChild center = NGUITools.FindInParents<UICenterOnChild>(gameObject);
		if (center != null && center.enabled) center.CenterOn(transform);
	}
}
