/*
 * Works out how many farms the player has unlocked. Total high score from the save slot is
 * converted to a player level through EXPInfoManager. Farms keyed "1" to "12" in the hashtable are
 * then checked in order against their UnlockLevel.
 */
using System;

using System.Xml.Serialization;

using System.Collections;


public class FarmUnlockInfo
{
	public int FarmID;
	public int UnlockLevel;
}


public class FarmUnlockInfoManager
{
    public Hashtable FarmUnlockInfoList;
    public static FarmUnlockInfoManager instance;

    int iMaxFarmLevels = 12;

    public int GetFarmUnlockID()
    {
        int totalEXP = Convert.ToInt32(SaveSlot.instance.GetData(SaveSlot.savetype.TOTAL_HIGH_SCORE, null, 0));  

        return GetFarmUnlockIDByEXP(totalEXP);
    }

    /// <summary>
    /// Returns i - 1 at the first farm whose UnlockLevel is above the player level, and skips keys
    /// that are missing. If no farm blocks, the loop ends with i at 13 and the result is 12. For
    /// example, with farms 1 and 2 met and farm 3 needing level 10, a level-7 player gets 2.
    /// </summary>
    public int GetFarmUnlockIDByEXP(int totalEXP)
    {
        int playerLV;

        playerLV = EXPInfoManager.instance.GetEXPLevel(totalEXP);
        FarmUnlockInfo tmpInfo;
        int i = 0;

        for (i = 1; i <= iMaxFarmLevels; i++)
        {
            if (FarmUnlockInfoList.Contains(i.ToString()))
            {
                tmpInfo = (FarmUnlockInfo)FarmUnlockInfoList[i.ToString()];
                if (playerLV < tmpInfo.UnlockLevel)
                {
                    return (i - 1);
                }
            }
        }

        if (i >= iMaxFarmLevels)
        {
            return iMaxFarmLevels;
        }

        return 0;
    }

}
