using System.Collections;

/// <summary>
/// EXPInfoList is keyed by the level number as a string ("1", "2", ...), so lookups with int keys
/// miss. Levels absent from the list are skipped.
/// </summary>
public class EXPInfoManager
{
    public static EXPInfoManager instance;    	//we can change the maximum level here
	public int maxLevels = 30;	

	//this is a Level,EXPPointsNeeded key value
    public Hashtable EXPInfoList;

    /// <summary>
    /// Linear scan on the level field that ignores keys. Returns null when no entry matches.
    /// </summary>
    public EXPInfo GetEXPInfo(int iLevel)
    {
        foreach (DictionaryEntry item in EXPInfoList)
        {
            EXPInfo tempInfo = (EXPInfo)item.Value;

            if (tempInfo.level == iLevel)
            {
                return tempInfo;
            }
        }

        return null;
    }

    //From what level is this EXP? e.g. 15,385	

    public int GetEXPLevel(int iEXP)
    {
        EXPInfo lCurrentLevel;

        int i = 0;
        for (i = 1; i <= maxLevels; i++)
        {
            if (EXPInfoList.Contains(i.ToString()))
            {
                lCurrentLevel = (EXPInfo)EXPInfoList[i.ToString()];
                if (iEXP < lCurrentLevel.totalLevelEXP)
                {
                    return i - 1;
                }
            }
        }

        //default is not larger than the max, so we are returning the max?
        if (i >= maxLevels)
        {
            return maxLevels;
        }

        return 0;
    }

    //Prettifing the experience into what the level is now. e.g. Level 4 -> 385, this function determines what
    //385 means as a level without the need of knowing XP exact values

    public string GetEXPLevelString(int iEXP)
    {
        EXPInfo lCurrentLevel = null;
        EXPInfo lPreviousLevel = null;

        int iPreviousLevel = 0;

        //consider the previousLevel and the current value,
        //which meant I,
        //get the percentage; 
        //(current-prev) / (max-prev);

        int i = 0;
        for (i = 1; i <= maxLevels; i++)
        {
            if (EXPInfoList.Contains(i.ToString()))
            {
                lCurrentLevel = (EXPInfo)EXPInfoList[i.ToString()];
                if (iEXP < lCurrentLevel.totalLevelEXP)
                {
                    iPreviousLevel = i - 1;
                    if (iPreviousLevel > 0)
                    {
                        if (EXPInfoList.Contains(iPreviousLevel.ToString()))
                        {
                            //requires old level
                            lPreviousLevel = (EXPInfo)EXPInfoList[iPreviousLevel.ToString()];
                            string returnString = (iEXP - lPreviousLevel.totalLevelEXP).ToString() + "/" + lCurrentLevel.levelEXP.ToString();

                            return returnString;
                        }
                    }
                    else
                    {
                        //special case, first time, neat!
                        if (iEXP < lCurrentLevel.totalLevelEXP)
                        {
                            string returnString = iEXP.ToString() + "/" + lCurrentLevel.totalLevelEXP.ToString();

                            return returnString;
                        }

                        string returnString2 = lCurrentLevel.totalLevelEXP.ToString() + "/" + lCurrentLevel.totalLevelEXP.ToString();

                        return returnString2;
                    }
                }
            }
        }

        return string.Empty; //default behavior
    }

    //gets the percentage of the EXP that is till the next level
    public float GetEXPLevelPercentage(int iEXP)
    {
        EXPInfo lCurrentLevel = null;
        EXPInfo lPreviousLevel = null;

        int iPreviousLevel = 0;

        //consider the previousLevel and the current value,
        //which meant I,
        //get the percentage; 
        //(current-prev) / (max-prev);

        int i = 0;
        for (i = 1; i <= maxLevels; i++)
        {
            if (EXPInfoList.Contains(i.ToString()))
            {
                lCurrentLevel = (EXPInfo)EXPInfoList[i.ToString()];
                if (iEXP < lCurrentLevel.totalLevelEXP)
                {
                    iPreviousLevel = i - 1;
                    if (iPreviousLevel > 0)
                    {
                        if (EXPInfoList.Contains(iPreviousLevel.ToString()))
                        {
                            lPreviousLevel = (EXPInfo)EXPInfoList[iPreviousLevel.ToString()];

                            //(current-prev) / (max-prev);
                            return ((iEXP - lPreviousLevel.totalLevelEXP) / (float)lCurrentLevel.levelEXP);
                        }
                    }
                    else
                    {
                        //special case, first time, neat!
                        if (iEXP < lCurrentLevel.totalLevelEXP)
                        {

                            return iEXP / (float)(lCurrentLevel.totalLevelEXP);
                        }
                    }
                }
            }
        }

        if (i >= maxLevels)
        {
            return 1f;
        }

        return 0; //default behavior
    }
}
