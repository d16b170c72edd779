/*
 * Exposes only the integer result read from payload index 0 of its reply.
 */
using UnityEngine;
using fastJSON;

public class DLogClick:DMessageBase
{	
	public DLogClick():base(929903)
	{
	}
	public int m_iResult { 
		get { return GetInt(0, data);}
	}
}
