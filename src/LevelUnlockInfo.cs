/*
 * Pairs a level number with param, which is read as its unlock piece count.
 */
using UnityEngine;

public class LevelUnlockInfo 
{
	public int level;
	public int param;
}
