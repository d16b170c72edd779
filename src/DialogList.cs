/*
 * Looks up an object by string key in m_DialogList, returning null when the key is absent; Init
 * only sets a flag once.
 */
using UnityEngine;
using System.Collections.Generic;

public class DialogList {
	
	public static DialogList instance = null;
	public Dictionary<string,object> m_DialogList;
	private bool bInit = false;
	
	void Init()
	{
		if( bInit )
			return;
		
		bInit = true;
	}
	
	public object GetDialogList(string sKey)
	{
		Init();
		if( m_DialogList.ContainsKey(sKey) )
		{
			return m_DialogList[sKey];
		}
		
		return null;
	}
	
	
}
