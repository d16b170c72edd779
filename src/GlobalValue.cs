/*
 * Defines two integer vector structs that only hold their components, and a MonoBehaviour with no
 * methods whose static fields keep game-wide values. These include the life count, energy tank,
 * growth speed multiplier, the extra stage's chapter and stage names, and flags for the extra
 * stage, edit stage and screen navigation. Other code reads and writes these fields directly.
 */
using UnityEngine;

public struct iVector2
{
	public int x;
	public int y;
	public iVector2(int i,int j)
	{
		x = i;
		y = j;
	}
}

public struct iVector3
{
	public int x;
	public int y;
	public int z;
	public iVector3(int i, int j, int k)
	{
		x = i;
		y = j;
		z = k;
	}
}


public class GlobalValue : MonoBehaviour {
	public static int playerLife = 5;
	
	public const int extraStageCommonEnergy = 5;
	public static bool challengeFlag = false;
	
	public static int energyTank = 0;
	public static float growSpeedMultiply = 1;
		
	// 運作額外關卡(天空城)
	public static bool activeUpdateExtraStage = true;
	
	// 額外關卡目前要開ámap的關卡
	public static string currExtraChapter = string.Empty;
	public static string currExtraStage = string.Empty;
	// Extra stage flag
	public static bool extraStageFlag = false;
	
	// Level Edit Stage Flag
	public static bool editStageFlag = false;
	
	public static bool noLifeGoFarmFlag = false;
	public static bool goChapterFlag = false;
	public static bool goMapFlag = false;
	//facebookLogin
	public static bool facebookLoginFlag = false;
}
