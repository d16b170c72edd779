/*
 * Holds one Facebook message entry and links its UIToggle to FBMgr's shared delete list. Each
 * change of the toggle flips m_bDel and adds or removes this GameObject.
 */
using UnityEngine;
using System.Collections.Generic;

public class fbmsginfo : MonoBehaviour 
{
	public string m_id;
	public string m_fromFBId;
	public string m_data;
	public bool m_bDel;

	public UIToggle toggle;
	void Start () 
	{
	
	}
	
	void Update () 
	{
	}

	void Awake()
	{
		// Uses the UIToggle on the same GameObject; without one, no change handler is registered.
		toggle = GetComponent<UIToggle>();
		if ( toggle != null)
		{
			EventDelegate.Add(toggle.onChange, Toggle);
		}
	}

	void OnDestroy()
	{
		if ( toggle != null)
		{
			EventDelegate.Remove(toggle.onChange, Toggle);
		}
	}

	public void Toggle()
	{
		m_bDel = !m_bDel;
		if (!m_bDel)
		{
			FBMgr.instance.dellist.Add(this.gameObject);
		}
		else
		{
			FBMgr.instance.dellist.Remove(this.gameObject);
		}
	}
}
