/*
 * Exposes only the integer result read from payload index 0.
 */
using UnityEngine;
using fastJSON;

public class DStageLevelResponse:DMessageBase
{
	public DStageLevelResponse():base(920301)
	{
	}
	public int m_iResult
	{
		get { return GetInt(0, data);}
	}
	
}
