// Stand-in for NGUI's UITweener and the tweens the game uses (TweenPosition, TweenScale,
// TweenColor): each moves its target from "from" to "to" over duration seconds of real time as
// frames pass, so a paused game (timeScale 0) does not stop it, then turns itself off.
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
	public float duration = 1f;

	float mFactor = 0f;

	void Update ()
	{
		mFactor = duration > 0f ? Mathf.Clamp01(mFactor + RealTime.deltaTime / duration) : 1f;
		OnUpdate(mFactor);
		if (mFactor >= 1f) enabled = false;
	}

	abstract protected void OnUpdate (float factor);

	/// <summary>Starts the object's tween of type T (added if missing) from the start, over duration.</summary>
	static public T Begin<T> (GameObject go, float duration) where T : UITweener
	{
		T comp = go.GetComponent<T>();
		if (comp == null) comp = go.AddComponent<T>();
		comp.duration = duration;
		comp.mFactor = 0f;
		comp.enabled = true;
		return comp;
	}
}

public class TweenPosition : UITweener
{
	public Vector3 from;
	public Vector3 to;

	public Vector3 value
	{
		get { return transform.localPosition; }
		set { transform.localPosition = value; }
	}

	protected override void OnUpdate (float factor) { value = from * (1f - factor) + to * factor; }
}

public class TweenScale : UITweener
{
	public Vector3 from = Vector3.one;
	public Vector3 to = Vector3.one;

	public Vector3 value
	{
		get { return transform.localScale; }
		set { transform.localScale = value; }
	}

	protected override void OnUpdate (float factor) { value = from * (1f - factor) + to * factor; }

	static public TweenScale Begin (GameObject go, float duration, Vector3 scale)
	{
		TweenScale comp = Begin<TweenScale>(go, duration);
		comp.from = comp.value;
		comp.to = scale;
		return comp;
	}
}

/// <summary>Tweens the colour of the widget on its object.</summary>
public class TweenColor : UITweener
{
	public Color from = Color.white;
	public Color to = Color.white;

	public Color value
	{
		get
		{
			UIWidget w = GetComponent<UIWidget>();
			return w != null ? w.color : Color.white;
		}
		set
		{
			UIWidget w = GetComponent<UIWidget>();
			if (w != null) w.color = value;
		}
	}

	protected override void OnUpdate (float factor) { value = Color.Lerp(from, to, factor); }

	static public TweenColor Begin (GameObject go, float duration, Color color)
	{
		TweenColor comp = Begin<TweenColor>(go, duration);
		comp.from = comp.value;
		comp.to = color;
		return comp;
	}
}
