// Stand-in for NGUI's UIButton and UIButtonScale: on being pressed they tint or scale the tween
// target, and turning UIButton off tints it in disabledColor. No hover is raised here, so the hover
// settings are only kept.
using UnityEngine;

public class UIButton : MonoBehaviour
{
	/// <summary>The object whose widget is tinted; this object if not set.</summary>
	public GameObject tweenTarget;
	public Color hover = new Color(225f / 255f, 200f / 255f, 150f / 255f, 1f);
	public Color pressed = new Color(183f / 255f, 163f / 255f, 123f / 255f, 1f);
	public Color disabledColor = Color.grey;
	public float duration = 0.2f;

	Color mColor;
	bool mInitDone = false;

	/// <summary>The colour at rest: the target widget's colour when first looked at.</summary>
	public Color defaultColor
	{
		get
		{
			if (!mInitDone) OnInit();
			return mColor;
		}
		set
		{
			if (!mInitDone) OnInit();
			mColor = value;
		}
	}

	/// <summary>Takes touches: enabled, with its collider (if it has one) enabled.</summary>
	public bool isEnabled
	{
		get
		{
			if (!enabled) return false;
			Collider col = GetComponent<Collider>();
			return col == null || col.enabled;
		}
		set
		{
			Collider col = GetComponent<Collider>();
			if (col != null) col.enabled = value;
			else enabled = value;
			if (!mInitDone) OnInit();
			if (tweenTarget != null) TweenColor.Begin(tweenTarget, 0.15f, value ? defaultColor : disabledColor);
		}
	}

	void OnInit ()
	{
		mInitDone = true;
		if (tweenTarget == null) tweenTarget = gameObject;
		UIWidget widget = tweenTarget.GetComponent<UIWidget>();
		mColor = widget != null ? widget.color : Color.white;
	}

	/// <summary>Back to the resting colour at once when turned off.</summary>
	void OnDisable ()
	{
		if (mInitDone && tweenTarget != null)
		{
			TweenColor tc = tweenTarget.GetComponent<TweenColor>();
			if (tc != null)
			{
				tc.value = mColor;
				tc.enabled = false;
			}
		}
	}

	void OnPress (bool isPressed)
	{
		if (isEnabled && UICamera.currentTouch != null)
		{
			if (!mInitDone) OnInit();
			if (tweenTarget != null) TweenColor.Begin(tweenTarget, duration, isPressed ? pressed : defaultColor);
		}
	}
}

public class UIButtonScale : MonoBehaviour
{
	/// <summary>The transform scaled; this object's if not set.</summary>
	public Transform tweenTarget;
	public Vector3 hover = new Vector3(1.1f, 1.1f, 1.1f);
	public Vector3 pressed = new Vector3(1.05f, 1.05f, 1.05f);
	public float duration = 0.2f;

	Vector3 mScale;
	bool mStarted = false;

	void Start ()
	{
		if (!mStarted)
		{
			mStarted = true;
			if (tweenTarget == null) tweenTarget = transform;
			mScale = tweenTarget.localScale;
		}
	}

	void OnDisable ()
	{
		if (mStarted && tweenTarget != null)
		{
			TweenScale tc = tweenTarget.GetComponent<TweenScale>();
			if (tc != null)
			{
				tc.value = mScale;
				tc.enabled = false;
			}
		}
	}

	void OnPress (bool isPressed)
	{
		if (enabled)
		{
			if (!mStarted) Start();
			TweenScale.Begin(tweenTarget.gameObject, duration, isPressed ? Scale(mScale, pressed) : mScale);
		}
	}

	static Vector3 Scale (Vector3 a, Vector3 b) { return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z); }
}
