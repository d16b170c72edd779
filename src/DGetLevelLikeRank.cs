using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using fastJSON;

/// <summary>
/// Reply to UGetLevelLikeRank, id 910305. Field 1 holds "level", "like" (how many players like the
/// level) and "likerank" (the player's own value, 0 when not given).
/// </summary>
public class DGetLevelLikeRank:DMessageBase
{
	public DGetLevelLikeRank():base(920305)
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
}
