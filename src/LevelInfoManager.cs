/*
 * Indexes level records by name and by chapter, and answers per-level questions such as energy
 * costs, unlock state, next level, trophy awards and stars. LevelInfoList must be assigned from
 * outside before use. Init builds stageMap and chapterMap from it the first time it is called, and
 * most getters call Init first. The name scans (GetLevelInfo, GetLevelID, IsLevelOpen and the
 * story getters) walk LevelInfoList directly instead. Star totals are read from and written to
 * SaveSlot under STARFOUND, covering unlocked levels plus the saved extra stage list.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class LevelInfoManager {
	
	public static LevelInfoManager instance = null;
	/// <summary>
	/// Maps a level name to its LevelInfo; when two records share a name, the first one enumerated
	/// is kept.
	/// </summary>
	private Hashtable stageMap = new Hashtable();
	/// <summary>
	/// Maps a Chapter value to a ChapterInfo whose stageList collects that chapter's levels in
	/// LevelInfoList enumeration order.
	/// </summary>
	private Hashtable chapterMap = new Hashtable();
	
	public Hashtable LevelInfoList = null;
	private bool	bInit		= false;
	

	public LevelInfoManager(){
	}
		
	/// <summary>
	/// Runs its body once per instance, so later changes to LevelInfoList are not reflected in the
	/// two maps. Entries whose value is not a LevelInfo are skipped.
	/// </summary>
	void Init(){
		if(bInit==true)
			return;
		foreach(DictionaryEntry kv in LevelInfoList){
			LevelInfo info = kv.Value as LevelInfo;
			if(info!=null){
				if(!chapterMap.ContainsKey(info.Chapter)){
					chapterMap[info.Chapter] = new ChapterInfo();
				}
				ChapterInfo chapter = chapterMap[info.Chapter] as ChapterInfo;
				if(chapter!=null){
					chapter.stageList.Add(info);
				}
				// A duplicate name has already been appended to its chapter's stageList above, but
				// only the first record with that name is reachable through stageMap.
				if(!stageMap.ContainsKey(info.LevelName)){
					stageMap[info.LevelName] = info;
				}
				else{
					Debug.LogError("(LevelInfoManager) Duplicate stage name.");
				}
			}
		}
		bInit = true;
	}
	
	public ChapterInfo GetChapterInfo(string chapter){
		Init();
		// Hashtable returns null for an absent key and the as cast keeps it null, so an unknown
		// chapter yields null.
		ChapterInfo res = chapterMap[chapter] as ChapterInfo;
		return res;
	}
	
	/// <summary>
	/// Linear scan of LevelInfoList without Init; it returns the first match in Hashtable
	/// enumeration order, or null.
	/// </summary>
	public LevelInfo GetLevelInfo(string sName){
		foreach(DictionaryEntry kv in LevelInfoList){
			LevelInfo level = (LevelInfo)kv.Value;
			if( level.LevelName == sName ){
				return level;
			}
		}
		return null;
	}
		
	public int GetLevelID(string stage)
	{
		// Takes the Hashtable key of the matching entry as the ID; Int32.Parse throws if that key
		// text is not an integer. A result of 0 means no level matched.
		foreach(DictionaryEntry kv in LevelInfoList){
			LevelInfo level = (LevelInfo)kv.Value;
			if( level.LevelName == stage )
				return System.Int32.Parse(kv.Key.ToString());
		}
		return 0;
	}
		
	/// <summary>
	/// Returns the raw LevelInfoList, not stageMap, after making sure the maps are built.
	/// </summary>
	public Hashtable GetSatgeMap(){
		Init();
		return LevelInfoList;
	}
		
	/// <summary>
	/// Example: if A's NextLevelName is B and B's Enable is anything other than "TRUE", the result
	/// is "StageClear". If B is enabled or is not in stageMap, the result is B. An unknown sName
	/// comes back unchanged.
	/// </summary>
	public string GetNextLevelName(string sName){
		Init();
		string sNext = sName;
		if(stageMap.ContainsKey(sName)){
			LevelInfo info = stageMap[sName] as LevelInfo;
			if(info!=null){
				sNext = info.NextLevelName;
			}
		}
		// Next stage is not unlocked.
		if(sNext!=sName && sNext!=null && stageMap.ContainsKey(sNext)){
			LevelInfo info = stageMap[sNext] as LevelInfo;
			if(info!=null && info.Enable != "TRUE"){
				sNext = "StageClear";
			}	
		}
		return sNext;
	}
	
	/// <summary>
	/// Like the other cost getters below, it returns -1 when the level name is unknown.
	/// </summary>
	public int GetPlayEnergy(string levelName){
		Init();
		if(stageMap.ContainsKey(levelName)){
			LevelInfo li = stageMap[levelName] as LevelInfo;
			if(li!=null){
				return li.PlayEnergy;
			}
		}
		return -1;
	}
	
	public int GetPlayEnergyMin(string levelName){
		Init();
		if(stageMap.ContainsKey(levelName)){
			LevelInfo li = stageMap[levelName] as LevelInfo;
			if(li!=null){
				return li.PlayEnergyMin;
			}
		}
		return -1;
	}
	
	public int GetRetryEnergy(string levelName){
		Init();
		if(stageMap.ContainsKey(levelName)){
			LevelInfo li = stageMap[levelName] as LevelInfo;
			if(li!=null){
				return li.RetryEnergy;
			}
		}
		return -1;
	}
	
	public int GetChallengeEnergy(string levelName){
		Init();
		if(stageMap.ContainsKey(levelName)){
			LevelInfo li = stageMap[levelName] as LevelInfo;
			if(li!=null){
				return li.ChallengeEnergy;
			}
		}
		return -1;
		
	}

	/// <summary>
	/// Returns the Enable text itself, which elsewhere is compared with "TRUE", or null when no
	/// level matches.
	/// </summary>
	public string IsLevelOpen(string sName)
	{
		foreach(DictionaryEntry kv in LevelInfoList)
		{
			LevelInfo level = (LevelInfo)kv.Value;
			if( level.LevelName == sName )
			{
				return level.Enable;
			}
		}
		
		return null;	
	}
	
	public string GetLevelMode( string sName )
	{
		foreach(DictionaryEntry kv in LevelInfoList)
		{
			LevelInfo level = (LevelInfo)kv.Value;
			if( level.LevelName == sName )
			{
				return level.Mode;
			}
		}
		
		return null;
	}
	
	public ArrayList GetEnterStageStoryName(string sStageName){
		foreach(DictionaryEntry kv in LevelInfoList){
			LevelInfo level = (LevelInfo)kv.Value;
			if( level.LevelName == sStageName ){
				return level.enterStageStoryName;
			}
		}
		return null;
	}
	
	public ArrayList GetLeaveStageStoryName(string sStageName){
		foreach(DictionaryEntry kv in LevelInfoList){
			LevelInfo level = (LevelInfo)kv.Value;
			if( level.LevelName == sStageName ){
				return level.leaveStageStoryName;
			}
		}
		return null;
	}
	
	public int GetStoryTime(string sStageName){
		foreach(DictionaryEntry kv in LevelInfoList){
			LevelInfo level = (LevelInfo)kv.Value;
			if( level.LevelName == sStageName ){
				return level.storyTime;
			}
		}
		// Falls back to 5 when no level matches.
		return 5;
	}
	
	/// <summary>
	/// With prevRank -1, only the award for trophyRank itself is paid: 1 gives copper, 2 silver, 3
	/// or above gold, and below 1 nothing. Otherwise every rank from prevRank+1 through trophyRank
	/// is summed, so prevRank 1 to trophyRank 3 pays silver plus gold, and ranks above 3 add
	/// nothing. An unknown level gives 0.
	/// </summary>
	public int GetTrophyAward( string levelName,			// level name
							   int trophyRank,				// level achieved
							   int prevRank = -1 )			// previous level achieved
	{
		Init();
		int award = 0;
		if(stageMap.ContainsKey(levelName)){
			LevelInfo li = stageMap[levelName] as LevelInfo;
			if(li!=null){
				// Just unlocked the rank.
				if( prevRank == -1 )
				{
					switch(trophyRank){
					case 1:
						return li.TrophyAwardCopper;
					case 2:
						return li.TrophyAwardSilver;
					case 3:
						return li.TrophyAwardGold;
					default:
						if(trophyRank>3){
							return li.TrophyAwardGold;   
						}
						return 0;
					}
				}
				else
				{
					for(int i = (prevRank + 1); i <= trophyRank; ++i){
						switch(i){
						case 1:
							award += li.TrophyAwardCopper;
							break;
						case 2:
							award += li.TrophyAwardSilver;
							break;
						case 3:
							award += li.TrophyAwardGold;
							break;
						}
					}
					return award;
				}
			}
		}
		return 0;
	}
	
	public int GetUnlockCost(string levelName){
		Init();
		if(stageMap.ContainsKey(levelName)){
			LevelInfo li = stageMap[levelName] as LevelInfo;
			if(li!=null){
				return li.UnlockCost;
			}
		}
		return -1;
	}
	
	public int GetDifficulty(string levelName){
		Init();
		if(stageMap.ContainsKey(levelName)){
			LevelInfo li = stageMap[levelName] as LevelInfo;
			if(li!=null){
				return li.Difficulty;
			}
		}
		return -1;   
	}
	
	/// <summary>
	/// Moves the saved star total toward totalStar by changing per-level STARFOUND values within 0
	/// to 3. It returns the part of the difference that could not be placed. Unlocked entries of
	/// LevelInfoList are adjusted first, in enumeration order, then the extra stages, which have no
	/// Enable check.
	/// </summary>
	public int SetPlayerTotalStar(int totalStar){
		Init();
		int curTotalStar = GetPlayerTotalStar();
		int residualStar = totalStar - curTotalStar;
		foreach(DictionaryEntry kv in LevelInfoList){
			if(residualStar==0){
				break;
			}
			LevelInfo li = (LevelInfo)kv.Value;
			int curLevelStar = System.Convert.ToInt32( SaveSlot.instance.GetData(SaveSlot.savetype.STARFOUND, li.LevelName, 0) );
			if(li.Enable!="TRUE"){
				// ignore if not unlocked.
			}else if(residualStar>0 && curLevelStar<3){
				// When adding, a level holding curLevelStar can take 3-curLevelStar more. Example:
				// residual 5 on a 0-star level saves 3 and leaves 2. Residual 2 on a 1-star level
				// takes the else branch, saves 3 and ends at 0.
				if(residualStar-(3-curLevelStar)>0){
					SaveSlot.instance.SaveData(SaveSlot.savetype.STARFOUND, 3, li.LevelName);
					residualStar-=(3-curLevelStar);
				}else{
					SaveSlot.instance.SaveData(SaveSlot.savetype.STARFOUND, curLevelStar+residualStar, li.LevelName);
					residualStar = 0;
				}
			}else if(residualStar<0 && curLevelStar>0){
				// When removing, residual -2 on a 3-star level saves 1 and ends at 0. Residual -5
				// on a 3-star level saves 0 and leaves -2.
				if(residualStar+curLevelStar>0){
					SaveSlot.instance.SaveData(SaveSlot.savetype.STARFOUND, curLevelStar+residualStar, li.LevelName);
					residualStar = 0;
				}else{
					SaveSlot.instance.SaveData(SaveSlot.savetype.STARFOUND, 0, li.LevelName);
					residualStar+=curLevelStar;
				}
			}
		}
		// extra stage
		Dictionary<string, object> extraStageMap = SaveSlot.instance.GetDataDirctionary(SaveSlot.savetype.EXTRA_STAGE_LIST);
		// Only the keys of the extra stage list are used, as level names for STARFOUND.
		if(extraStageMap!=null){
			foreach(KeyValuePair<string, object> kv in extraStageMap){
				if(residualStar==0){
					break;
				}
				int curLevelStar = System.Convert.ToInt32(SaveSlot.instance.GetData(SaveSlot.savetype.STARFOUND, kv.Key, 0));
				if(residualStar>0 && curLevelStar<3){
					if(residualStar-(3-curLevelStar)>0){
						SaveSlot.instance.SaveData(SaveSlot.savetype.STARFOUND, 3, kv.Key);
						residualStar-=(3-curLevelStar);
					}else{
						SaveSlot.instance.SaveData(SaveSlot.savetype.STARFOUND, curLevelStar+residualStar, kv.Key);
						residualStar = 0;
					}					
				}else if(residualStar<0 && curLevelStar>0){
					if(residualStar+curLevelStar>0){
						SaveSlot.instance.SaveData(SaveSlot.savetype.STARFOUND, curLevelStar+residualStar, kv.Key);
						residualStar = 0;
					}else{
						SaveSlot.instance.SaveData(SaveSlot.savetype.STARFOUND, 0, kv.Key);
						residualStar+=curLevelStar;
					}
				}
			}
		}
		return residualStar;
	}
	
	/// <summary>
	/// Sums STARFOUND over unlocked levels and over extra stage keys, capping each level at 3, so a
	/// saved value of 5 counts as 3. SetPlayerTotalStar uses this sum as its starting point.
	/// </summary>
	public int GetPlayerTotalStar(){
		Init();
		int playerTotalStar = 0;
		foreach(DictionaryEntry kv in LevelInfoList){
			LevelInfo li = (LevelInfo)kv.Value;
			if(li.Enable=="TRUE"){
				int curLevelStar = System.Convert.ToInt32( SaveSlot.instance.GetData(SaveSlot.savetype.STARFOUND, li.LevelName, 0) );
				if(curLevelStar>3){
					curLevelStar = 3;
				}
				playerTotalStar+=curLevelStar;
			}
		}
		// extra stage
		Dictionary<string, object> extraStageMap = SaveSlot.instance.GetDataDirctionary(SaveSlot.savetype.EXTRA_STAGE_LIST);
		if(extraStageMap!=null){
			foreach(KeyValuePair<string, object> kv in extraStageMap){
				int curLevelStar = System.Convert.ToInt32(SaveSlot.instance.GetData(SaveSlot.savetype.STARFOUND, kv.Key, 0));
				if(curLevelStar>3){
					curLevelStar = 3;
				}
				playerTotalStar+=curLevelStar;
			}			
		}
		return playerTotalStar;	
	}
}
