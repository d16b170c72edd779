// Stand-in for NGUI's UIRoot: the top of a UI, keeping the list of roots and the height the UI
// is laid out for; it scales itself so that height spans two world units, as NGUI does.
using System.Collections.Generic;
using UnityEngine;

public class UIRoot : MonoBehaviour
{
	public enum Scaling
	{
		PixelPerfect,
		FixedSize,
		FixedSizeOnMobiles,
	}

	/// <summary>Every enabled root.</summary>
	static public List<UIRoot> list = new List<UIRoot>();

	/// <summary>FixedSize: the UI is laid out for manualHeight whatever the screen's height.</summary>
	public Scaling scalingStyle = Scaling.FixedSize;
	public int manualHeight = 720;
	public int minimumHeight = 320;
	public int maximumHeight = 1536;

	/// <summary>The UI's height in its own units: manualHeight when fixed, else the screen's, clamped.</summary>
	public int activeHeight
	{
		get
		{
			if (scalingStyle == Scaling.FixedSize) return manualHeight;
#if UNITY_IPHONE || UNITY_ANDROID
			if (scalingStyle == Scaling.FixedSizeOnMobiles) return manualHeight;
#endif
			int height = Mathf.Max(2, Screen.height);
			if (height < minimumHeight) return minimumHeight;
			if (height > maximumHeight) return maximumHeight;
			return height;
		}
	}

	void OnEnable ()
	{
		if (!list.Contains(this)) list.Add(this);
	}

	void OnDisable ()
	{
		list.Remove(this);
	}

	void Start ()
	{
		UpdateScale();
	}

	void Update ()
	{
		UpdateScale();
	}

	void UpdateScale ()
	{
		float h = activeHeight;
		if (h > 0f)
		{
			float size = 2f / h;
			Vector3 ls = transform.localScale;
			if (ls.x != size || ls.y != size || ls.z != size) transform.localScale = new Vector3(size, size, size);
		}
	}
}
