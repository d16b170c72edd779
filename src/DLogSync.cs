/*
 * Exposes the integer result at payload index 0 and a string at index 1.
 */
using UnityEngine;
using fastJSON;

public class DLogSync:DMessageBase
{	
	public DLogSync():base(929902)
	{
	}
	public int m_iResult { 
		get { return GetInt(0, data);}
	}
	public string m_sTable { 
		get { return GetString(1, data);}
	}
}
