/*
 * Looks up per-plant unlock data keyed by the plant ID as a string. A plant counts as unlocked
 * when the EXP level derived from the saved total high score reaches its UnlockLevel. Unknown IDs
 * are locked and report an unlock time of 0.
 */
using UnityEngine;
using System.Collections;

public class PlantUnlockInfoManager {
	
	public Hashtable    PlantUnlockInfoList = null;
	public static PlantUnlockInfoManager instance	= null;

	public PlantUnlockInfoManager()
	{
	}

	public bool IsPlantUnlocked( int iPlantID )
	{
		// updated for EXP-1028
		int HighestScore = System.Convert.ToInt32( SaveSlot.instance.GetData(SaveSlot.savetype.TOTAL_HIGH_SCORE, null, 0) );
		int Level = EXPInfoManager.instance.GetEXPLevel( HighestScore );
		if( PlantUnlockInfoList.Contains(iPlantID.ToString()) ){
			PlantUnlockInfo info = (PlantUnlockInfo)PlantUnlockInfoList[iPlantID.ToString()];
			if( Level >= info.UnlockLevel ){
				return true;
			}
		}
		
		return false;
	}
	
	public int GetPlantUnlockTime( int iPlantID )
	{
		if( PlantUnlockInfoList.Contains(iPlantID.ToString()) ){
			PlantUnlockInfo info = (PlantUnlockInfo)PlantUnlockInfoList[iPlantID.ToString()];
			return info.PlantTime;
		}
		
		return 0;
	}
}
