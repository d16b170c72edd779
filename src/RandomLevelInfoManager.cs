/*
 * Describes the setup of a randomly generated level, including sizes, asset names and item limits.
 * The manager picks one entry at random from a table of these setups.
 */
using UnityEngine;
using System.Collections;
using P31RestKit;
using System;
using fastJSON;

public class RandomLevelInfo
{
	public int GroundWidth;
	public int GroundHeight;
	public string Background;
	public string Hole;
	public int MaxNumHoles;
	public string Player;
	public string Goal;
	public string BGM;
	public string Stars;
	public int numStars;
	public string MainCamera;
	public string Fragile;
	public int MaxNumFragiles;
	public string ArrowOnces;
	public int MaxNumArrowOnces;
	public string Tile;
	public string GameClass;
}

public class RandomLevelInfoManager 
{
	public Hashtable RandomLevelInfoList;

	public static RandomLevelInfoManager instance = null;

	public RandomLevelInfo GetRandomScene()
	{
		if (RandomLevelInfoList.Count > 0) 
		{
			int i = 0;
			// The int overload of Range excludes the upper bound, so rand falls in 0..Count-1. The
			// loop counts entries until it reaches rand, so with Count 3 and rand 2 it returns the
			// third entry enumerated.
			int rand = UnityEngine.Random.Range (0, RandomLevelInfoList.Count);
			
			foreach (DictionaryEntry de in RandomLevelInfoList) 
			{
				if (i == rand) 
				{
					// Yields null if the stored value is not a RandomLevelInfo.
					RandomLevelInfo result = de.Value as RandomLevelInfo;
					
					return result;
				}
				i++;
			}
		}
		
		// Reached only when the table is empty.
		return null;
	}
}
