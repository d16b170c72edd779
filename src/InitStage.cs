/*
 * Runs the startup stage that loads the game's setting tables and hands each parsed table to its
 * singleton. init resets timers, may create an emulator object, and starts DataStructList. update
 * then polls until DataStructList reports parsing finished and calls initData once. initData asks
 * CSVHandler for each CSV table and JsonHandler for each JSON file, all with onLoaded as the
 * callback; the handler's delegate type picks which overload runs. Both overloads count
 * completions in the static settingCnt and broadcast "PurchaseManagerConnectToStore" once
 * IsAllFinished sees the count match both lists. ChangeLanguage reloads one conversation file
 * through the same JSON path.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class InitStage : BasicStage
{
    #region all List json
	/// <summary>
	/// Static count of completed loads, compared by IsAllFinished against the combined size of both
	/// name lists; initData sets it back to zero before requesting.
	/// </summary>
	static int settingCnt = 0;
    #endregion
	
	HttpHandler.ServerType serverType;
	/// <summary>
	/// Latches once initData has run, so the per-frame polling in update starts the loads only one
	/// time.
	/// </summary>
	bool startInitData = false;
    /// <summary>
    /// Set by ChangeLanguage so the next conversation-text callback clears the old text, adds the
    /// new text and broadcasts "ResetAllText"; that callback sets it back to false.
    /// </summary>
    bool bChangeLanguage = false;

    /// <summary>
    /// Static lists of the CSV table names and JSON file names requested by initData; their counts
    /// define how many callbacks make up a finished load.
    /// </summary>
    static List<string> settingList = new List<string>();
    static List<string> jsonsettingList = new List<string>();

	public override void init(ChangeStageParamater param)
	{
        TimerManager.instance.init();
		if(HttpHandler.instance.useEmulator)
			initServerEmulator();
		
		DataStructList.instance.init();
		serverType = HttpHandler.instance.serverType;
	}

	public static bool IsAllFinished()
	{
        // Example: 12 CSV names plus 4 JSON names (one conversation file and three others) give
        // 16, so this returns true only when settingCnt is exactly 16 and DataStructList has
        // finished parsing.
        return (DataStructList.instance.ParseFinished && settingCnt == settingList.Count + jsonsettingList.Count);
	}
	
	public override void suspend()
	{
		
	}
	
	public override void resume()
	{
		
	}
	
	public override void update(float deltaTime)
	{
		if(!startInitData)
		{
			// Loads wait for DataStructList because IsAllFinished also depends on its
			// ParseFinished flag.
			if(DataStructList.instance.ParseFinished)
			{
				initData();
				startInitData = true;
			}
		}
	}
	
	public override void draw()
	{
		
	}
	
	void initServerEmulator()
	{
		GameObject go = new GameObject("ServerEmulator");
		Object.DontDestroyOnLoad(go);
	}
	
	public override void getPreloadResources(List<string> resourceList)
	{
		// Turns each versioned file key into a preload path. Keys containing any of the three
		// markers are skipped. Contains matches anywhere in the key, not just at its start.
		foreach(KeyValuePair<string, int> kvp in ResourceCenter.instance.FileVersionTable)
		{
            if (kvp.Key.Contains("assetsbundleCategory"))
                continue;
            else if (kvp.Key.Contains("FileVersionList"))
                continue;
            else if (kvp.Key.Contains("ResourcesAB/Audio/Battle/placeholder"))
                continue;

            // Example: "ResourcesAB/Audio/Battle/hit" becomes "Audio/Battle/hit.mp3", and
            // "ResourcesAB/csvData/LevelInfoManager" becomes "csvData/LevelInfoManager.txt". Any
            // other key gets ".prefab".
            string fix = ".prefab";
            if (kvp.Key.Contains("Audio/"))
                fix = ".mp3";
            else if (kvp.Key.Contains("csvData/"))
                fix = ".txt";
            resourceList.Add(kvp.Key.Replace("ResourcesAB/", string.Empty) + fix);
		}
	}
	
    public void ChangeLanguage()
    {
        string jsonPath = string.Empty;
       
        // A language with no case leaves jsonPath empty, so nothing is loaded and bChangeLanguage
        // stays false.
        switch (StageManager.instance.language)
        {
	        case Language.CHINESE:
	            jsonPath = "ConversationTextManager_CHT";
	            break;
	        
	        case Language.CHINESE_SIMP:
	            jsonPath = "ConversationTextManager_CHS";
	            break;
	        
	        case Language.ENGLISH:
	            jsonPath = "ConversationTextManager_ENG";
	            break;
	        
	        case Language.FRENCH:
	            jsonPath = "ConversationTextManager_FRN";			
	            break;
	        
	        case Language.GERMAN:
	            jsonPath = "ConversationTextManager_GER";
	            break;
	        
	        case Language.ITALIAN:
	            jsonPath = "ConversationTextManager_ITA";			
	            break;
	        
	        case Language.PORTUGUESE:
	            jsonPath = "ConversationTextManager_POR";			
	            break;
	        
	        case Language.SPANISH:
	            jsonPath = "ConversationTextManager_SPA";			
	            break;
	        
	        case Language.JAPANESE:
	            jsonPath = "ConversationTextManager_JPN";			
	            break;
	        
	        case Language.KOREAN:
	            jsonPath = "ConversationTextManager_KOR";			
	            break;
	        
	        case Language.RUSSIAN:
	            jsonPath = "ConversationTextManager_RUS";			
	            break;
		}

        if (jsonPath != string.Empty)
        {
            Debug.Log(jsonPath);
                    
            bChangeLanguage = true;
            // The loaded file arrives at the object overload of onLoaded, which also increments
            // settingCnt.
            JsonHandler.instance.loadFile(jsonPath, onLoaded, ZipLoaderManager.instance.settingFile);
        }
    }
	
	void initData()
	{
		// The counter and the CSV list are reset here before any request goes out, because
		// callbacks may start counting as soon as loading begins.
		settingCnt = 0;
		settingList.Clear();
		//csv
		settingList.Add("AvatarItemManager");
		settingList.Add("AvatarSuitManager");
		settingList.Add("LevelInfoManager");
		settingList.Add("EXPInfoManager");
		settingList.Add("LevelUnlockInfoManager");
        settingList.Add("LoadingTipsManager");
		settingList.Add("FarmUnlockInfoManager");
		settingList.Add("PlantUnlockInfoManager");
		settingList.Add("ScoreSectionInfoManager");
		settingList.Add("ShopItemTableManager");
		settingList.Add("ServerPostManager");
		settingList.Add("RandomLevelInfoManager");
        // Adds exactly one conversation file for a matched language; for an unmatched language
        // none is added.
        switch (StageManager.instance.language)
        {
            case Language.CHINESE:
                jsonsettingList.Add("ConversationTextManager_CHT");
                break;

            case Language.CHINESE_SIMP:
                jsonsettingList.Add("ConversationTextManager_CHS");
                break;

            case Language.ENGLISH:
                jsonsettingList.Add("ConversationTextManager_ENG");
                break;

            case Language.FRENCH:
                jsonsettingList.Add("ConversationTextManager_FRN");
                break;

            case Language.GERMAN:
                jsonsettingList.Add("ConversationTextManager_GER");
                break;

            case Language.ITALIAN:
                jsonsettingList.Add("ConversationTextManager_ITA");
                break;

            case Language.PORTUGUESE:
                jsonsettingList.Add("ConversationTextManager_POR");
                break;

            case Language.SPANISH:
                jsonsettingList.Add("ConversationTextManager_SPA");
                break;

            case Language.JAPANESE:
                jsonsettingList.Add("ConversationTextManager_JPN");
                break;

            case Language.KOREAN:
                jsonsettingList.Add("ConversationTextManager_KOR");
                break;

            case Language.RUSSIAN:
                jsonsettingList.Add("ConversationTextManager_RUS");
                break;
        }
        jsonsettingList.Add("DialogList");
        jsonsettingList.Add("ChapterList");
        jsonsettingList.Add("ExtraChapter01");

		foreach(string name in settingList)
		{
			Debug.Log(name);
            // Asset-bundle mode needs the "csvData/<name>.txt" path; other modes pass the bare
            // table name.
            if (ResourceCenter.instance.LoadingMode == ResourceCenter.eLOADINGMODE.ASSET_BUNDLE)
            {
                string filename = "csvData/" + name + ".txt";
                CSVHandler.instance.loadFileFromAssetBundle(filename, onLoaded, ZipLoaderManager.instance.settingFile);
            }
            else
            {
                CSVHandler.instance.loadFile(name, onLoaded, ZipLoaderManager.instance.settingFile);
            }
		}

		foreach(string name in jsonsettingList)
		{
			Debug.Log(name);
			JsonHandler.instance.loadFile(name, onLoaded, ZipLoaderManager.instance.settingFile);
		}
	}
    
	//jsonData
    void onLoaded(string name, object data)
    {
		// Counted first, for every JSON callback whatever its name, so unrecognised names still
		// move the count toward finished.
		settingCnt++;

        switch (name)
        {
            #region ConversationTextManager
            case "ConversationTextManager_CHT":
            case "ConversationTextManager_CHS":
            case "ConversationTextManager_ENG":
            case "ConversationTextManager_FRN":
            case "ConversationTextManager_GER":
            case "ConversationTextManager_ITA":
            case "ConversationTextManager_POR":
            case "ConversationTextManager_SPA":
            case "ConversationTextManager_JPN":
            case "ConversationTextManager_KOR":
            case "ConversationTextManager_RUS":
                // Only a runtime language change clears the existing text groups; the startup load
                // adds "Global" without clearing.
                if (bChangeLanguage)
                {
                    ConversationTextManager.ClearTextGroup();
                }
                ConversationTextManager.AddTextGroup("Global", (Dictionary<string, object>)data);
                if (bChangeLanguage)
                {
                    Telmeno.EventManager.Broadcast("ResetAllText");
                    bChangeLanguage =false;
                }
                break;
            #endregion
            #region Plist
            case "DialogList":
                // Only the first load creates the DialogList singleton. A later load of the same
                // file leaves the existing instance and its data untouched.
                if (DialogList.instance == null)
                {
                    DialogList.instance = new DialogList();
                    DialogList.instance.m_DialogList = (Dictionary<string, System.Object>)data;
                }
                break;

            case "ChapterList":
                if(ChapterListMgr.instance == null)
                {
                    ChapterListMgr.instance = new ChapterListMgr();
                    ChapterListMgr.instance.m_ChapterList = (ArrayList)data;
                }
                
                break;
            
            case "ExtraChapter01":
                // Unlike the two lists above, this is overwritten on every load.
                ServerSessionMgr.m_ExtraChapterJson = (ArrayList)data;
                break;
            #endregion
        }

        // Checked after each callback, so the broadcast fires from whichever callback, CSV or
        // JSON, brings the count level with the total.
        if (IsAllFinished())
        {
            Telmeno.EventManager.Broadcast("PurchaseManagerConnectToStore");
        }
    }

    //csvData
	void onLoaded(string name, ArrayList data)
	{
       
        // Reset on every call so parser logging is on only for the one file named in
        // ResourceCenter's debug settings.
        DataParser.instance.DebugLog = false;
        if (ResourceCenter.instance.debugCsvFile && ResourceCenter.instance.debugCsvFineName == name)
        {
            DataParser.instance.DebugLog = true;
        }
		
		ParserObejectMap result = DataParser.instance.CSVParser(data);
        
		// A null parse returns before counting, so that table never adds to settingCnt.
		if(result == null)
		{	
			return;
		}
		settingCnt ++;

        // Dispatch uses the name from the parser's result, not the requested name; an unmatched
        // name is still counted but stored nowhere.
        switch (result.name)
        {
            #region LevelInfoManager
            case "LevelInfoManager":
                LevelInfoManager.instance = (LevelInfoManager)result.targetObj;
                break;
            #endregion

            #region EXPInfoManager
            case "EXPInfoManager":
                EXPInfoManager.instance = (EXPInfoManager)result.targetObj;
                break;
            #endregion

            #region LevelUnlockInfoManager
            case "LevelUnlockInfoManager":
                LevelUnlockInfoManager.instance = (LevelUnlockInfoManager)result.targetObj;
                break;
            #endregion

            #region FarmUnlockInfoManager
            case "FarmUnlockInfoManager":
                FarmUnlockInfoManager.instance = (FarmUnlockInfoManager)result.targetObj;
                break;
            #endregion

            #region PlantUnlockInfo
            case "PlantUnlockInfoManager":
                PlantUnlockInfoManager.instance = (PlantUnlockInfoManager)result.targetObj;
                break;
            #endregion

            #region ScoreSectionInfo
            case "ScoreSectionInfoManager":
                ScoreSectionInfoManager.instance = (ScoreSectionInfoManager)result.targetObj;
                break;
            #endregion

            #region LoadingTipsManager
            case "LoadingTipsManager":
                LoadingTipsManager.instance = (LoadingTipsManager)result.targetObj;
                break;
            #endregion

            #region ShopItemTableManager
            case "ShopItemTableManager":
                ShopItemTableManager.instance = (ShopItemTableManager)result.targetObj;
                break;
            #endregion

            #region StringTableManager
            case "StringTableManager":
                StringTableManager.instance = (StringTableManager)result.targetObj;
                break;
            #endregion

            #region ServerPostManager
            case "ServerPostManager":
                ServerPostManager.instance = (ServerPostManager)result.targetObj;
                break;
            #endregion
			
			case "RandomLevelInfoManager" :
				RandomLevelInfoManager.instance = (RandomLevelInfoManager)result.targetObj;
				break;
			
			case "AvatarSuitManager" :
                AvatarSuitManager.instance = (AvatarSuitManager)result.targetObj;
				break;
			
			case "AvatarItemManager" :
                AvatarItemManager.instance = (AvatarItemManager)result.targetObj;
				break;
        }

        // Same completion check as the JSON overload, since either kind of callback may be the
        // last.
        if (IsAllFinished())
        {
            Telmeno.EventManager.Broadcast("PurchaseManagerConnectToStore");
        }
	}
}
