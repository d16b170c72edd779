// Stand-in for NGUI's UIToggle, UIProgressBar and UISlider: controls that keep a value and run
// their onChange list when it changes.
using System.Collections.Generic;
using UnityEngine;

public class UIToggle : MonoBehaviour
{
	/// <summary>The toggle whose onChange is running.</summary>
	static public UIToggle current;

	/// <summary>Shown (alpha 1) while on, hidden (alpha 0) while off.</summary>
	public UIWidget activeSprite;
	public bool startsActive = false;
	public List<EventDelegate> onChange = new List<EventDelegate>();

	bool mIsActive = true;
	bool mStarted = false;

	/// <summary>On or off. Before Start this sets the starting state.</summary>
	public bool value
	{
		get { return mStarted ? mIsActive : startsActive; }
		set
		{
			if (!mStarted) startsActive = value;
			else Set(value);
		}
	}

	/// <summary>Takes the starting state, running onChange for it, as NGUI does.</summary>
	void Start ()
	{
		mIsActive = !startsActive;
		mStarted = true;
		Set(startsActive);
	}

	void OnClick ()
	{
		if (enabled) value = !value;
	}

	void Set (bool state)
	{
		if (mIsActive == state) return;
		mIsActive = state;
		if (activeSprite != null) activeSprite.alpha = state ? 1f : 0f;
		if (current == null)
		{
			current = this;
			EventDelegate.Execute(onChange);
			current = null;
		}
	}
}

public class UIProgressBar : MonoBehaviour
{
	/// <summary>The bar whose onChange is running.</summary>
	static public UIProgressBar current;

	public List<EventDelegate> onChange = new List<EventDelegate>();

	[SerializeField] protected float mValue = 1f;

	/// <summary>0..1; setting a new value runs onChange.</summary>
	public float value
	{
		get { return mValue; }
		set
		{
			float before = mValue;
			mValue = Mathf.Clamp01(value);
			if (before != mValue && current == null)
			{
				current = this;
				EventDelegate.Execute(onChange);
				current = null;
			}
		}
	}
}

public class UISlider : UIProgressBar
{
}
