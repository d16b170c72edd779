/*
 * Exposes the integer result found at payload index 0, nothing else.
 */
using UnityEngine;
using fastJSON;

public class DUpdateLevelLikeRank:DMessageBase
{
	public DUpdateLevelLikeRank():base(920306)
	{
	}
	public int m_iResult
	{
		get { return GetInt(0, data);}
	}
}
