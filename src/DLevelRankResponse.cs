/*
 * Reads a rank reply: the result at payload index 0 and, from the dictionary at index 1, the
 * "stage_list" array and the "level" text, both read without a presence check.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using fastJSON;

public class DLevelRankResponse:DMessageBase
{
	public const int RETURN_DATA_NOTFIND = 997 ;
	public const int RETURN_FRIENDS_NOTFOUND =1006;
	
	public DLevelRankResponse():base(920303)
	{
	}
	public int m_iResult
	{
		get { return GetInt(0, data);}
	}
	public IDictionary m_Data
	{
		get { return GetDictionary(1, data);}
	}
	public ArrayList GetStageLevel
	{
		get { return (ArrayList)m_Data["stage_list"];}
	}
	
	public string m_sLevel
	{
		get { return m_Data["level"].ToString();}
	}
}
