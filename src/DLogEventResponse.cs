/*
 * Exposes just the integer result held at payload index 0 of its reply.
 */
using UnityEngine;
using fastJSON;

public class DLogEventResponse:DMessageBase
{	
	public DLogEventResponse():base(929901)
	{
	}
	public int m_iResult {
		get { return GetInt(0, data);}
	}
}
