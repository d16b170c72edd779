using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using fastJSON;

/// <summary>
/// Reply to UChapterUnlock, id 910307. Field 1 echoes the stored "chapter" and "unlock_state".
/// </summary>
public class DChapterUnlock:DMessageBase
{
	public DChapterUnlock():base(920307)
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
	/// <summary>
	/// A stored unlock is kept in ServerSessionMgr.ChapterUnlockData, as the full download of
	/// UAllLevel would give it.
	/// </summary>
	public override void HandleResponse()
	{
		if(m_iResult == 0 && m_Data != null && m_Data.Contains("chapter"))
		{
			ServerSessionMgr.ChapterUnlockData[m_Data["chapter"].ToString()] = m_Data["unlock_state"];
		}
	}
}
