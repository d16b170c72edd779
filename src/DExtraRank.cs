using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using fastJSON;

/// <summary>
/// Reply to UExtraRank, id 910309. Field 1 holds "stage_list", the friends ranked by their total
/// extra-stage score, each with "fb_id" and "score".
/// </summary>
public class DExtraRank:DMessageBase
{
	public DExtraRank():base(920309)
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
}
