/*
 * Looks up a level's unlock piece count in a table keyed by the level number as a string.
 */
using UnityEngine;
using System.Collections;
using P31RestKit;
using System;
using fastJSON;

public class LevelUnlockInfoManager 
{
	public Hashtable LevelUnlockInfoList;
	
	public static LevelUnlockInfoManager instance = null;
	
	public int GetUnlockPieces(int iLevel)
	{
		// The key is the level as text, so level 3 looks up "3". Levels not in the table get 5.
		if (LevelUnlockInfoList.Contains (iLevel.ToString())) 
		{
			LevelUnlockInfo info = (LevelUnlockInfo)LevelUnlockInfoList[iLevel.ToString()];
			return info.param;
		}
		return 5;
	}
}
