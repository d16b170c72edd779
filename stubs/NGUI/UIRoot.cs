// Stand-in for NGUI's UIRoot: the top of a UI, keeping the list of roots and the height the UI
// is laid out for; it scales itself so that height spans two world units, as NGUI does.
using System.Collections.Generic;
using UnityEngine;

public class UIRoot : MonoBehaviour
{
	/// <summary>Every enabled root.</summary>
	static public List<UIRoot> list = new List<UIRoot>();

	/// <summary>The UI is laid out for this height whatever the screen's height.</summary>
	public int manualHeight = 720;

	/// <summary>The UI's height in its own units.</summary>
	public int activeHeight
	{
		get { return manualHeight; }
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
