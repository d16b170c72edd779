// Stand-in for NGUI's UIToggle, UIProgressBar and UISlider: controls that keep a value and run
// their onChange list when it changes.
using System.Collections.Generic;
using UnityEngine;

public class UIToggle : MonoBehaviour
{
	/// <summary>Every toggle alive, for the radio groups.</summary>
	static public List<UIToggle> list = new List<UIToggle>();
	/// <summary>The toggle whose onChange is running.</summary>
	static public UIToggle current;

	/// <summary>Toggles sharing a non-zero group are radio buttons: one on at a time.</summary>
	public int group = 0;
	/// <summary>Shown (alpha 1) while on, hidden (alpha 0) while off.</summary>
	public UIWidget activeSprite;
	public bool startsActive = false;
	public bool optionCanBeNone = false;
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
			else if (group == 0 || value || optionCanBeNone) Set(value);
		}
	}

	void Awake () { list.Add(this); }
	void OnDestroy () { list.Remove(this); }

	/// <summary>Takes the starting state, running onChange for it, as NGUI does.</summary>
	void Start ()
	{
		if (mStarted) return;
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
		if (!mStarted)
		{
			mIsActive = state;
			startsActive = state;
			if (activeSprite != null) activeSprite.alpha = state ? 1f : 0f;
		}
		else if (mIsActive != state)
		{
			if (group != 0 && state)
			{
				foreach (UIToggle cb in list.ToArray())
					if (cb != this && cb != null && cb.group == group) cb.Set(false);
			}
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
}

public class UIProgressBar : MonoBehaviour
{
	/// <summary>The bar whose onChange is running.</summary>
	static public UIProgressBar current;

	/// <summary>With 2 or more, the value snaps to that many evenly spaced steps.</summary>
	public int numberOfSteps = 0;
	public List<EventDelegate> onChange = new List<EventDelegate>();

	[SerializeField] protected float mValue = 1f;

	/// <summary>0..1; setting a new value runs onChange.</summary>
	public float value
	{
		get
		{
			if (numberOfSteps > 1) return Mathf.Round(mValue * (numberOfSteps - 1)) / (numberOfSteps - 1);
			return mValue;
		}
		set
		{
			float before = this.value;
			mValue = Mathf.Clamp01(value);
			if (before != this.value && current == null)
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
