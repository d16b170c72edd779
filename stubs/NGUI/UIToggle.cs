// Stand-in for NGUI's UIToggle and UISlider: controls that keep a value; the toggle runs its
// onChange list when its value changes.
using System.Collections.Generic;
using UnityEngine;

public class UIToggle : MonoBehaviour
{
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
		EventDelegate.Execute(onChange);
	}
}

public class UISlider : MonoBehaviour
{
	[SerializeField] float mValue = 1f;

	/// <summary>0..1.</summary>
	public float value
	{
		get { return mValue; }
		set { mValue = Mathf.Clamp01(value); }
	}
}
