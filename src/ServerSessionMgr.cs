/*
 * Runs the game's client session with its server as one static class. Every member is static, so
 * the state machine, the flags answered by responses and the cached level, chapter and avatar
 * tables are shared across the process. A state is an ordered enum, and most request methods send
 * only when GetCurrState() has reached a given state. Each one builds a request object and calls
 * Send with a timeout callback that tells HttpHandler or the UI. The Parse methods turn response
 * lists into the caches.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

using Metsys.Bson;

using Telmeno;

/// <summary>
/// Derives from ScriptableObject, but no member needs an instance; callers use the class name
/// directly.
/// </summary>
public class ServerSessionMgr : ScriptableObject
{
    /// <summary>
    /// Declaration order is the session's progress, since the gates below compare states with &lt;
    /// and &gt;=. For example, in CHECK_VERSION GetAllLevelData (&gt;= LOGIN) sends, but
    /// UploadAvatar (&gt;= GET_PLAYER_INFO) returns false. Reordering members changes every gate.
    /// </summary>
    public enum ServerSessionState
    {
        IDEL,
        WAIT_INIT,
        CHECK_SERVER,
        INIT_SERVER,
        INIT,
        INIT_FINISH,
        INIT_FAIL,
        NETWORK_ERROR,
        VERSION_ERROR,
        ERROR,
        LOGIN,
        CHECK_FB_LOGIN,
        CHECK_VERSION,
        // CREATE_PLAYER, USABLE and SERVERSESSION_SUCCEED are never entered; they mark points for
        // ">=" gates. The first two are passed from GET_PLAYER_INFO on (the login has made the
        // player), the last one only by PLAYING.
        CREATE_PLAYER,
        USABLE,
        GET_PLAYER_INFO,
        GET_ALL_LEVEL_DATA,
        GET_FRIEND_LAST_LEVEL,
        SERVERSESSION_SUCCEED,
        PLAYING,
    }
    /// <summary>
    /// The first state after a successful login: from here the server knows the player.
    /// </summary>
    public const ServerSessionState eSessionState_Created = ServerSessionState.CHECK_VERSION;
    /// <summary>
    /// Progress of the level update request that LevelUpdate starts by setting SEND; the rest of
    /// its path is driven by whoever reads m_bLevelUpdateReq.
    /// </summary>
    public enum ReqState
    {
        IDLE,
        SEND,
        WAIT,
    }
    /// <summary>
    /// The setters below write only m_nextstate; the current state moves only through
    /// SetCurrtState, which keeps the old value in m_prvstate.
    /// </summary>
    public static ServerSessionState m_currstate = ServerSessionState.IDEL;
    public static ServerSessionState m_prvstate = ServerSessionState.IDEL;
    public static ServerSessionState m_nextstate = ServerSessionState.IDEL;

    /// <summary>
    /// Written by the CheckServer coroutine; they stay false while the probe runs, so a caller
    /// polls until one becomes true.
    /// </summary>
    public static bool m_bServerExist = false;
    public static bool m_bServerNotExist = false;
    public static bool m_bCheckServer = false;

    /// <summary>
    /// Flags set from responses; ClearTempData resets most of them but not m_bFbLogin or
    /// m_bFbIdChange.
    /// </summary>
    public static bool m_bLogin = false;
    public static bool m_bFbLogin = false;
    public static bool m_bGetACC = false;
    public static bool m_bGetCurrnetLevel = false;
    public static bool m_bGetFriendLevel = false;
    public static bool m_bGetALLLevelData = false;
    public static bool m_bChangeAcc = false;
    public static bool m_bFbIdChange = false;
    public static bool m_bChangeCompletement = false;

    public static bool m_bSetStateError = false;
    public static bool m_bCheckVersion = false;

    /// <summary>
    /// Set when a store ticket request is sent, so SetErrorState knows to reset the purchase in
    /// progress.
    /// </summary>
    public static bool m_bGettingTicket = false;
    public static bool m_bIniting = false;

    /// <summary>
    /// When false, LogToServer sends nothing but still reports true once PLAYING.
    /// </summary>
    public static bool m_bEnableLogToServer = false;

    /// <summary>
    /// Sent as the mode of level and level list requests, and as the "True"/"False" platform string
    /// of the extra chapter check.
    /// </summary>
    public static bool m_bMode = true;

    public static ReqState m_bLevelUpdateReq = ReqState.IDLE;

    /// <summary>
    /// Keyed by each entry's "level" value; each value is the whole response dictionary for that
    /// level.
    /// </summary>
    public static Dictionary<string, object> AllLevelData = new Dictionary<string, object>();
    public static Dictionary<string, object> ChapterUnlockData = new Dictionary<string, object>();

    public static Dictionary<string, object> LeaderboardData = new Dictionary<string, object>();

    /// <summary>
    /// AvatarItem is the raw source; AvatarHead, AvatarBody and AvatarSuit are rebuilt from it by
    /// ParseAvatarItemData.
    /// </summary>
    public static Dictionary<string, object> AvatarItem = new Dictionary<string, object>();
    public static Dictionary<string, object> AvatarHead = new Dictionary<string, object>();
    public static Dictionary<string, object> AvatarBody = new Dictionary<string, object>();
    public static Dictionary<string, object> AvatarSuit = new Dictionary<string, object>();

    /// <summary>
    /// "-1" is the value before an account is known; AsyncLogCoin sends nothing while it holds.
    /// </summary>
    public static string m_sAccount = "-1";
    public static string m_sCurrentPlayLevel = "1";

    public static int m_iExp = 0;
    public static int m_iGoldCoin = -1;

    public static string m_sCurrentFinishLevel = "1";
    public static int m_sCurrentLevelScore = 0;
    public static int m_sCurrentLevelStar = 0;

    /// <summary>
    /// Null until friend data is set; GetFriendAtLevel tells that case apart from an empty list by
    /// returning null.
    /// </summary>
    public static ArrayList m_FriendLevelData;
    /// <summary>
    /// Read once by InitExtraChapter as the data of a level list response.
    /// </summary>
    public static ArrayList m_ExtraChapterJson;

    public static bool m_bResumePurchase = false;

    public static int m_currFbReqs = 0;
    public static int m_currGiftReqs = 0;

    /// <summary>
    /// Kept by showNetWorkError only when a non-null callback is passed, so an earlier callback
    /// survives later calls without one.
    /// </summary>
    public static NetWorkErrorCallBack networkerrorcallback = null;

    public static string m_sBuyId = System.String.Empty;

    /// <summary>
    /// Called for a purchase outside the PLAYING state. Unless an initialization is already
    /// running, it raises the error state, then records the product id so the purchase can be
    /// resumed. In PLAYING it does nothing.
    /// </summary>
    public static void ReInitForPurchase(string id)
    {
        if (GetCurrState() != ServerSessionState.PLAYING)
        {
            if (!m_bIniting)
            {
                SetErrorState();
            }
            m_bResumePurchase = true;
            m_sBuyId = id;
        }
    }

    public static ServerSessionState GetCurrState() { return m_currstate; }

    public static ServerSessionState GetNextState() { return m_nextstate; }

    public static void SetNextState(ServerSessionState nextstate)
    {
        m_nextstate = nextstate;
    }

    /// <summary>
    /// The only method that moves the current state; the value it replaces is kept as the previous
    /// state.
    /// </summary>
    public static void SetCurrtState(ServerSessionState nextstate)
    {
        m_prvstate = m_currstate;
        m_currstate = nextstate;
    }

    /// <summary>
    /// Besides asking for ERROR as next state, cancels a pending store ticket by resetting the
    /// purchase through PurchaseManager.
    /// </summary>
    public static void SetErrorState()
    {        
        m_bSetStateError = true;

        if (m_bGettingTicket)
        {
            PurchaseManager.ResetBuying(null);
        }

        SetNextState(ServerSessionState.ERROR);
    }

    public static void SetNetworkErrorState()
    {
        SetNextState(ServerSessionState.NETWORK_ERROR);
    }

    public static void SetWaitInitState()
    {
        SetNextState(ServerSessionState.WAIT_INIT);
    }

    public static void SetInitFailState()
    {
        SetNextState(ServerSessionState.INIT_FAIL);
    }

    /// <summary>
    /// Timeout for requests on the login and init path (level data, version, language, gift,
    /// announcement); it reports a timeout error instead of the plain timeout the others use.
    /// </summary>
    public static void MessageTimeOut(object obj)
    {     
        if (HttpHandler.instance.IsInit())
            HttpHandler.instance.MessageTimeOutError();
    }

    /// <summary>
    /// Plain timeout used by most requests in play; it is ignored while HttpHandler is not
    /// initialized.
    /// </summary>
    public static void NormalMessageTimeOut(object obj)
    {
        if (HttpHandler.instance.IsInit())
            HttpHandler.instance.MessageTimeOut();
    }

    /// <summary>
    /// Also broadcasts a UI event so the level leaderboard leaves its waiting state.
    /// </summary>
    public static void LeaderboardMessageTimeOut(object obj)
    {
        if (HttpHandler.instance.IsInit())
        {
            HttpHandler.instance.MessageTimeOut();
            EventManager.Broadcast("SetLeaderboardStateFail");
        }
    }

    /// <summary>
    /// Same as LeaderboardMessageTimeOut, but for the extra stage leaderboard.
    /// </summary>
    public static void ExtraLeaderboardMessageTimeOut(object obj)
    {
        if (HttpHandler.instance.IsInit())
        {
            HttpHandler.instance.MessageTimeOut();
            EventManager.Broadcast("SetExtraLeaderboardStateFail");
        }
    }

    /// <summary>
    /// Used by GetLevelList, so a timeout also closes the extra chapter loading panel.
    /// </summary>
    public static void ExtraMessageTimeOut(object obj)
    {
        if (HttpHandler.instance.IsInit())
        {
            HttpHandler.instance.MessageTimeOut();
            EventManager.Broadcast("DestroyExtraLoadingPanel");
        }
    }

    /// <summary>
    /// Sends nothing: marks the update as pending and records the level for whatever reads
    /// m_bLevelUpdateReq.
    /// </summary>
    public static void LevelUpdate(string levelname)
    {
        m_bLevelUpdateReq = ReqState.SEND;
        m_sCurrentPlayLevel = levelname;
    }

    /// <summary>
    /// Returns an empty string until the session reaches PLAYING.
    /// </summary>
    public static string GetPlayerCurrentLevel()
    {
        if (GetCurrState() >= ServerSessionState.PLAYING)
        {
            return m_sCurrentPlayLevel;
        }
        return string.Empty;
    }

    /// <summary>
    /// Asks for the scores of all Facebook friends in one level; returns false without sending
    /// until player info has been fetched.
    /// </summary>
    public static bool GetFriendScoreInLevel(string levelname)
    {
        if (GetCurrState() >= ServerSessionState.GET_PLAYER_INFO)
        {
            ULevelRankRequest req = new ULevelRankRequest();
            req.m_sFriendList = FBMgr.instance.AllFriendsID;
            req.m_sLevel = levelname;
            req.Send(LeaderboardMessageTimeOut);
            return true;
        }
        return false;        
    }

    /// <summary>
    /// Extra stage version of GetFriendScoreInLevel, with its own timeout event.
    /// </summary>
    public static bool GetFriendScoreInExtra()
    {
        if (GetCurrState() >= ServerSessionState.GET_PLAYER_INFO)
        {
            UExtraRank req = new UExtraRank();
            req.m_sFriendList = FBMgr.instance.AllFriendsID;
            req.Send(ExtraLeaderboardMessageTimeOut);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Sends the avatar items kept in the save slot; returns whether the request was sent.
    /// </summary>
    public static bool UploadAvatar()
    {
        if (GetCurrState() >= ServerSessionState.GET_PLAYER_INFO)
        {
            UAvatar req = new UAvatar();
            req.m_dData = SaveSlot.instance.GetAvatarItem();
            req.Send(NormalMessageTimeOut);
            return true;
        }
        return false;
    }

    public static bool UpdateLevelLikerank(string levelname, int likerank)
    {
        if (GetCurrState() >= ServerSessionState.PLAYING)
        {
            UUpdateLevelLikeRank req = new UUpdateLevelLikeRank();
            req.m_sLevel = levelname;
            req.m_iLikerank = likerank;
            req.Send(NormalMessageTimeOut);
            return true;
        }
        return false;
    }

    public static bool GetLevelLikerank(string levelname)
    {
        if (GetCurrState() >= ServerSessionState.PLAYING)
        {
            UGetLevelLikeRank req = new UGetLevelLikeRank();
            req.m_sLevel = levelname;
            req.Send(NormalMessageTimeOut);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Returns the "fb_id" values of the friend entries whose "stage_level", as a string, equals
    /// levelname. With entries stage_level 3 and 5 and levelname "3", only the first friend is
    /// listed. Returns null when no friend data has arrived yet.
    /// </summary>
    public static ArrayList GetFriendAtLevel(string levelname)
    {
        ArrayList retlist = new ArrayList();
        if (m_FriendLevelData == null)           
        {
            return null;
        }
        if (m_FriendLevelData.Count > 0)
        {
            for (int i = 0; i < m_FriendLevelData.Count; i++)
            {
                IDictionary scorebord = (IDictionary)m_FriendLevelData[i];
                if (scorebord.Contains("stage_level"))
                {
                    if (scorebord["stage_level"] != null &&
                        scorebord["stage_level"].ToString() == levelname)
                    {
                        retlist.Add(scorebord["fb_id"]);
                    }
                }
            }
        }
        
        return retlist;
    }

    /// <summary>
    /// Gated on LOGIN, not PLAYING, because level data is fetched during the session setup.
    /// </summary>
    public static bool GetAllLevelData()
    {
        if (GetCurrState() >= ServerSessionState.LOGIN)
        {
            UAllLevel req = new UAllLevel();                       
            req.Send(MessageTimeOut);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Rebuilds AllLevelData from scratch; a null list leaves it empty. Two entries with the same
    /// "level" make Add throw, and entries without "level" are skipped.
    /// </summary>
    public static void ParseAllLevelData(ArrayList leveldata)
    {
        AllLevelData.Clear();
        if (leveldata != null)
        {
            for (int i = 0; i < leveldata.Count; i++)
            {
                IDictionary scorebord = (IDictionary)leveldata[i];
                object obj = leveldata[i];
                if (scorebord.Contains("level"))
                {
                    AllLevelData.Add(scorebord["level"].ToString(), obj);
                }
            }
        }
    }

    /// <summary>
    /// Maps each "chapter" value to its "unlock_state"; it has the same rebuild and duplicate rules
    /// as ParseAllLevelData.
    /// </summary>
    public static void ParseChapterUnlockData( ArrayList chapterdata )
    {
        ChapterUnlockData.Clear();
        if ( chapterdata != null )
        {
            for ( int i = 0; i < chapterdata.Count; i++ )
            {
                IDictionary scorebord = ( IDictionary )chapterdata[i];
                if ( scorebord.Contains( "chapter" ) )
                {
                    ChapterUnlockData.Add( scorebord["chapter"].ToString(), scorebord["unlock_state"] );
                }
            }
        }
    }

    /// <summary>
    /// Sorts AvatarItem keys by their last character: '1' goes to AvatarHead, '2' to AvatarBody,
    /// and other keys are dropped. A head key whose body twin exists gives a suit. For example,
    /// "A1" and "A2" give the suit ID looked up for "A1", stored with value "1".
    /// </summary>
    public static void ParseAvatarItemData()
    {
        AvatarHead.Clear();
        AvatarBody.Clear();
        AvatarSuit.Clear();
        if (AvatarItem != null)
        {
            foreach (KeyValuePair<string, object> data in AvatarItem)
            {
                string sItemType = data.Key.ToString();
                // Takes the last character as the slot digit, so each key needs at least one
                // character.
                char cItemSuffix = sItemType[sItemType.Length - 1];
                Debug.Log(data.ToString());
                switch (cItemSuffix)
                {
                    case '1':
                        AvatarHead.Add(sItemType, data.Value.ToString());
                        break;
                    case '2':
                        AvatarBody.Add(sItemType, data.Value.ToString());
                        break;
                }
            }
            // Builds the body twin of each head key by replacing its last character with '2'. If
            // two heads map to the same suit ID, the second Add throws.
            foreach (KeyValuePair<string, object> head in AvatarHead)
            {
                string sHeadName = head.Key.ToString();
                char[] cBodyNameArray = sHeadName.ToCharArray();
                cBodyNameArray[sHeadName.Length - 1] = '2';
                string sBodyName = new string(cBodyNameArray);
                if (AvatarBody.ContainsKey(sBodyName))
                {                    
                    string sSuitName = AvatarItemManager.instance.GetAvatarSuitIDByItemID(sHeadName);
                    if (sSuitName != null)
                    {
                        AvatarSuit.Add(sSuitName, "1");
                    }
                    else
                    {
                        Debug.LogError("suitName is null.");
                    }
                }                
            }
        }        
    }

    /// <summary>
    /// Handles one batch of the extra chapter download. It updates the loading bar, saves each
    /// stage's json and a stage summary list for the chapter, then either requests the next batch
    /// or finishes. Passing flag false stops the chain after this batch.
    /// </summary>
    public static void ParseExtraChapterData(DLevelList responsemsg, bool flag = true)
    {        
        IDictionary extraLevelItem = null;
        IDictionary extraLevelInfo = null;

        ArrayList chapterStageList = new ArrayList();

        ArrayList extraLevelArray = responsemsg.GetStageList();
        EventManager.Broadcast("SetLoadingText", ConversationTextMapping.GetText("ExtraDownload"));

        // UpdateChapterCount counts down across batches; the highest value seen becomes the total
        // for the progress bar.
        int currChapterCount = responsemsg.UpdateChapterCount;

        if (currChapterCount > ServerSessionUpdate.m_updateChapterMax)
        {
            ServerSessionUpdate.m_updateChapterMax = currChapterCount;
        }

        if (ServerSessionUpdate.m_updateChapterMax > 0)
        {
            // With a total of 5, a batch reporting 5 gives (5-5+1)*100/5 = 20%, and one reporting
            // 1 gives 100%.
            int percent = (ServerSessionUpdate.m_updateChapterMax - currChapterCount + 1) * 100 / ServerSessionUpdate.m_updateChapterMax;
            EventManager.Broadcast("SetLoadingPercentage", percent.ToString() + "%");
			EventManager.Broadcast("SetLoadingBar", percent.ToString());
        }        

        if (extraLevelArray != null)
        {
            foreach (object item in extraLevelArray)
            {
                extraLevelItem = (IDictionary)item;
                // Only items with a chapter name, stage name and json are stored; the others are
                // skipped without error.
                if (extraLevelItem != null && extraLevelItem.Contains("chapter_name") && extraLevelItem.Contains("stage_name") && extraLevelItem.Contains("json"))
                {
                    extraLevelInfo = new Dictionary<string, object>();
                    if (extraLevelInfo != null)
                    {
                        extraLevelInfo["stage_name"] = extraLevelItem["stage_name"];
                        extraLevelInfo["coin"] = extraLevelItem["coin"];
                        extraLevelInfo["difficult"] = extraLevelItem["difficult"];
                        chapterStageList.Add(extraLevelInfo);
                    }

                    // Each stage's json is saved under its stage name, and the summary dictionary
                    // keeps just the name, coin and difficulty.
                    SaveSlot.instance.SaveData(SaveSlot.savetype.EXTRA_STAGE_LIST, extraLevelItem["json"], extraLevelItem["stage_name"].ToString());
                }
            }

            // The summary list is saved under the response's name even when no item qualified,
            // replacing any earlier list for that chapter.
            SaveSlot.instance.SaveData(SaveSlot.savetype.EXTRA_STAGES_IN_CHAPTER_LIST, chapterStageList, responsemsg.name);
            if (responsemsg.m_ExtraChapterSetting != null)
            {
                SaveSlot.instance.SaveData(SaveSlot.savetype.EXTRA_CHAPTER_SETTING_LIST, responsemsg.m_ExtraChapterSetting, responsemsg.name);
            }
        }

        // ContinueUpdated is compared as the exact string "True"; any other value ends the
        // download.
        if (responsemsg.ContinueUpdated == "True")
        {
            if (flag)
            {
                GetLevelList();
            }
        }
        else
        {
            EventManager.Broadcast("GetLevelListComplete");
            EventManager.Broadcast("DestroyExtraLoadingPanel");           

            // The tutorial starts only while the UNLOCK entry "ExtraStageTutorial" is still 0.
            if (Convert.ToInt32(SaveSlot.instance.GetData(SaveSlot.savetype.UNLOCK, "ExtraStageTutorial", 0)) == 0)
            {
                EventManager.Broadcast("OpenConversation", "ExtraStage_Tutorial01");
                EventManager.Broadcast("ExtraStageTutorialStart");
            }
            // Resets the total so the next download computes its percentages from fresh counts.
            ServerSessionUpdate.m_updateChapterMax = 0;
        }
    }

    /// <summary>
    /// Seeds the extra chapters once from m_ExtraChapterJson, guarded by the UNLOCK entry
    /// "InitExtraChapter". If parsing throws, the entry is not set to 1, so a later call tries
    /// again.
    /// </summary>
    public static void InitExtraChapter()
    {
        if (SaveSlot.instance != null && Convert.ToInt32(SaveSlot.instance.GetData(SaveSlot.savetype.UNLOCK, "InitExtraChapter", 0)) == 0)
        {
            try
            {
                // flag false keeps this local seeding from starting a server download.
                ParseExtraChapterData(new DLevelList() { data = m_ExtraChapterJson }, false);
                SaveSlot.instance.SaveData(SaveSlot.savetype.UNLOCK, 1, "InitExtraChapter");
            }
            catch (Exception)
            {
                Debug.Log("Init Extra Chapter error");
            }
        }
    }

    /// <summary>
    /// Sends score, stars, exp and cups for a level; nothing happens before PLAYING.
    /// </summary>
    public static void UpdateScore(string level, int score, int star, int exp, int cup)
    {
        if (GetCurrState() >= ServerSessionState.PLAYING)
        {
            UStageLevelRequest req = new UStageLevelRequest();
            req.m_sLevel = level;
            req.m_sScore = score;
            req.m_sStar = star;
            req.m_sExp = exp;
            req.m_sCup = cup;
            req.Send(NormalMessageTimeOut);
        }
    }

    /// <summary>
    /// Uploads the coin log rows for the current account whose flag is "0". The param argument is
    /// not read.
    /// </summary>
    public static void AsyncLogCoin( ArrayList param = null )
    {
        if ( GetCurrState() >= ServerSessionState.PLAYING && m_sAccount != "-1" )
        {
            ULogSync sync = new ULogSync();
            sync.m_sTableName = DatabaseManager.table_coin;
            sync.m_sPlatform = "mobile";
            // The first arrays list the columns; the next three give column, operator and value
            // pairs, so this matches flag = 0 and acc = m_sAccount.
            sync.m_sParams = DatabaseManager.db.SelectWhere( DatabaseManager.table_coin, new string[] { "coin_change", "type", "item", "cup", "total_coin", "create_time" }, new string[] { "flag", "acc" }, new string[] { "=", "=" }, new string[] { "0", m_sAccount } );
            sync.Send(NormalMessageTimeOut);
        }
    }

    /// <summary>
    /// Returns true in PLAYING whether or not a request went out. Null arguments leave the
    /// request's fields at their defaults, while the score is always set.
    /// </summary>
    public static bool LogToServer(string sEventId = null, string sLevelName = null, int sScore = 0, 
                                    string sStarNum = null, string sItemName = null, string sThinkTime = null)
    {
        if (GetCurrState() >= ServerSessionState.PLAYING)
        {
            if (m_bEnableLogToServer)
            {
                ULogEventRequest req = new ULogEventRequest();
                if (sEventId != null)
                {
                    req.m_sEventID = sEventId;
                }
                if (sLevelName != null)
                {
                    req.m_sLevel = sLevelName;
                }
                if (sStarNum != null)
                {
                    req.m_sStar_Num = sStarNum;
                }
                if (sItemName != null)
                {
                    req.m_sItem_Name = sItemName;
                }
                if (sThinkTime != null)
                {
                    req.m_sThink_Time = sThinkTime;
                }
                req.m_sScore = sScore;
                req.Send(NormalMessageTimeOut);
            }            
            return true;
        }
        return false;        
    }

    /// <summary>
    /// Coroutine: the caller must run it and then read m_bServerExist or m_bServerNotExist. A
    /// failed download counts as a missing server.
    /// </summary>
    public static IEnumerator CheckServer( string url )
    {
        // The emulator stands in for the server, so there is nothing to probe.
        if ( HttpHandler.instance != null && HttpHandler.instance.useEmulator )
        {
            m_bServerExist = true;
            yield break;
        }
        // Adds the current UTC time as a query value, so each probe URL differs.
        url = url + "?time=" + CommonFunc.getNowDateUtc();
        Debug.Log( "aa url: " + url ); 
        WWW www = new WWW( url );
        yield return www;
        if ( www.error == null )
        {
            Debug.Log( "aa www: " + www.text );
            string[] delimiters = new string[] { ";\r\n" };
            // The reply is split on ";\r\n" and only the first segment is checked for the marker
            // below.
            string[] parts = www.text.Split( delimiters, StringSplitOptions.RemoveEmptyEntries );
            Debug.Log( "aa parts: " + parts[0] );
            int index = parts[0].IndexOf( "996" );
            if ( index != -1 )            
            {
                m_bServerNotExist = true;
            }
            else
            {               
                m_bServerExist = true;
            }
        }
        else
        {                    
            m_bServerNotExist = true;
        }
    }

    /// <summary>
    /// Clears the probe and login flags before a new login attempt. It leaves m_bCheckServer,
    /// m_bCheckVersion, m_bFbLogin and m_bFbIdChange as they are.
    /// </summary>
    public static void ClearTempData()
    {
        m_bServerExist = false;
        m_bServerNotExist = false;
        m_bLogin = false;
        m_bGetACC = false;
        m_bGetCurrnetLevel = false;
        m_bGetFriendLevel = false;
        m_bGetALLLevelData = false;
        m_bChangeAcc = false;
        m_bChangeCompletement = false;
    }

    /// <summary>
    /// Asks the server for an Apple purchase ticket once all level data has been requested. The
    /// flag is set before sending, so SetErrorState can cancel it. A timeout resets the purchase.
    /// </summary>
    public static void GetAppleTicket(string sPID)
    {
        if (GetCurrState() >= ServerSessionState.GET_ALL_LEVEL_DATA)
        {
            UChargeApple ureq = new UChargeApple();            
            ureq.m_sPid = sPID;            
            m_bGettingTicket = true;            
            ureq.Send(PurchaseManager.ResetBuying);
        }
    }

    public static void CheckAppleTicket(string sTID, string sRID, bool isDev)
    {
        if (GetCurrState() >= ServerSessionState.GET_ALL_LEVEL_DATA)
        {
            UCheckTicketApple ureq = new UCheckTicketApple();
            ureq.m_sTID = sTID;
            ureq.m_sReceipt = sRID;
            ureq.m_bSandbox = true;
            ureq.Send(null);
        }
    }

    /// <summary>
    /// Google Play version of GetAppleTicket, with the same flag and timeout.
    /// </summary>
    public static void GetGooglePlayTicket(string sPID)
    {
        if (GetCurrState() >= ServerSessionState.GET_ALL_LEVEL_DATA)
        {
            UChargeGooglePlay ureq = new UChargeGooglePlay();
            ureq.m_sPid = sPID;            
            m_bGettingTicket = true;            
            ureq.Send(PurchaseManager.ResetBuying);
        }
    }

    /// <summary>
    /// Sends the store record for server checking; no timeout callback is given.
    /// </summary>
    public static void CheckGooglePlayTicket(string sTID, Dictionary<string, object> gpRecord, bool isDev)
    {
        if (GetCurrState() >= ServerSessionState.GET_ALL_LEVEL_DATA)
        {
            UCheckTicketGooglePlay ureq = new UCheckTicketGooglePlay();
            ureq.m_sTID = sTID;
            ureq.m_sOption = gpRecord;
            ureq.Send(null);
        }
    }

    public static void UpdateChapterLock(string chaptername, int state)
    {
        if (GetCurrState() >= ServerSessionState.PLAYING)
        {
            UChapterUnlock chapterUnlock = new UChapterUnlock();
            chapterUnlock.m_sChapterName = chaptername;
            chapterUnlock.m_iUnlockState = state;
            chapterUnlock.Send(NormalMessageTimeOut);
        }
    }

    /// <summary>
    /// Not gated, so it can run during CHECK_VERSION before any other gate opens. It sends the
    /// bundle version with the platform fixed to "GooglePlay".
    /// </summary>
    public static void CheckSystemVersion()
    {
        USystem req = new USystem();
        req.m_sSystem = "checkversion";
        req.m_sParam = CurrentBundleVersion.version;
        req.m_sPlatform = "GooglePlay";
        req.Send(MessageTimeOut);
    }

    /// <summary>
    /// Gate is strictly after LOGIN; the language enum is sent by name through the "g" format.
    /// </summary>
    public static void CheckSystemLanguage()
    {
        if (GetCurrState() > ServerSessionState.LOGIN)
        {
            USystem req = new USystem();
            req.m_sSystem = "checklanguage";
            req.m_sParam = StageManager.instance.language.ToString("g");
            req.Send(MessageTimeOut);
        }
    }

    /// <summary>
    /// Sends the saved version of each extra chapter; the parameter is null when no chapter
    /// settings are saved.
    /// </summary>
    public static void CheckSystemExtraChapter()
    {
        if (GetCurrState() > ServerSessionState.CHECK_VERSION)
        {
            USystem req = new USystem();
            req.m_sSystem = "checkextrachapter";
            Dictionary<string, int> param = GetExtraChapterSetting();
            req.m_sParam = param;
            req.m_sPlatform = m_bMode.ToString();
            req.Send(NormalMessageTimeOut);
        }
    }

    /// <summary>
    /// Gated strictly after LOGIN; an empty sParam is sent as it is.
    /// </summary>
    public static void CheckGiftSystem(string sParam = "")
    {
        if (GetCurrState() > ServerSessionState.LOGIN)
        {
            UGiftSystem req = new UGiftSystem();
            req.m_sSystem = "checkgift";
            req.m_sParam = sParam;            
            req.Send(MessageTimeOut);
        }
    }

    public static void CheckAnnouncement()
    {
        if (GetCurrState() > ServerSessionState.CHECK_VERSION)
        {
            UAnnouncement req = new UAnnouncement();
            req.Send(MessageTimeOut);
        }
    }

    public static void Cdkey(string param)
    {
        if (GetCurrState() >= ServerSessionState.PLAYING)
        {
            UCdkey cdkey = new UCdkey();
            cdkey.m_sParam = param;
            cdkey.m_sPlatform = "GooglePlay";
            cdkey.Send(NormalMessageTimeOut);
        }
    }

    public static void ClickLog(string param)
    {
        if (GetCurrState() >= ServerSessionState.PLAYING)
        {
            if (m_sCurrentPlayLevel == "Init" || m_sCurrentPlayLevel == "Click-Play" || m_sCurrentPlayLevel == "Click-Firstbook")
            {
                ULogClick clickLog = new ULogClick();
                clickLog.m_sParam = param;
                clickLog.Send(NormalMessageTimeOut);

                m_sCurrentPlayLevel = param;
            }            
        }
    }

    /// <summary>
    /// All three error types open the same dialog event and differ only in the text key.
    /// </summary>
    public static void showNetWorkError(ErrorType type, NetWorkErrorCallBack callback = null)
    {
        if (callback != null)
        {
            networkerrorcallback = callback;
        }
        string sMessage = string.Empty;
        switch (type)
        {
            case ErrorType.NoNetWorkConnection:
                sMessage = ConversationTextManager.GetText("NoNetWorkConnection",true);
                EventManager.Broadcast("NoNetWorkConnection_dialog",sMessage);
                break;
            case ErrorType.NoStoreConnection:
                sMessage = ConversationTextManager.GetText("NoGooglePlayStoreConnection",true);
                EventManager.Broadcast("NoNetWorkConnection_dialog",sMessage);
                break;
            case ErrorType.NoServerConnection:
                sMessage = ConversationTextManager.GetText("NoServerConnection",true);
                EventManager.Broadcast("NoNetWorkConnection_dialog",sMessage);
                break;
        }
    }

    /// <summary>
    /// Internet and Server, with no dialog: the caller shows its own.
    /// </summary>
    public static bool CheckNetWork()
    {
        return CheckNetWork((int)NetWorkType.Internet | (int)NetWorkType.Server, true);
    }

    /// <summary>
    /// check is a bit mask of NetWorkType values, tested in the order Internet, Store, Server. The
    /// first failing check shows its dialog, unless bHide is set, and returns false. For example,
    /// check 5 (Internet|Server) skips the store test.
    /// </summary>
    public static bool CheckNetWork(int check, bool bHide = false)
    {
        if ((check & (int)NetWorkType.Internet) > 0 && Application.internetReachability == NetworkReachability.NotReachable)
        {
            if (!bHide)
                showNetWorkError(ErrorType.NoNetWorkConnection);      
            return false;
        }        

        if ((check & (int)NetWorkType.Store) > 0 && !PurchaseManagerSwitch.IsReady())
        {
            if (!bHide)
                showNetWorkError(ErrorType.NoStoreConnection);     
            return false;
        }

        // The server counts as reachable only in PLAYING, so the earlier setup states fail this
        // check.
        if ((check & (int)NetWorkType.Server) > 0 && GetCurrState() != ServerSessionState.PLAYING)
        {
            if (!bHide)
                showNetWorkError(ErrorType.NoServerConnection);            
            return false;
        }

        return true;
    }

    /// <summary>
    /// Ungated, unlike most requests here; it sends at any state.
    /// </summary>
    public static void GetRandomLevel()
    {
        URandomLevel req = new URandomLevel();
        req.Send(NormalMessageTimeOut);
    }

    public static void GetLevel(string stageName)
    {
        ULevel req = new ULevel();
        req.m_sMode = m_bMode;
        req.stageName = stageName;
        req.Send(NormalMessageTimeOut);
    }

    /// <summary>
    /// Starts the extra chapter download that ParseExtraChapterData continues batch by batch,
    /// sending the saved chapter versions so the server can compare them.
    /// </summary>
    public static void GetLevelList()
    {
        if (GetCurrState() >= ServerSessionState.LOGIN)
        {
            ULevelList req = new ULevelList();
            req.m_sMode = m_bMode;
            Dictionary<string, int> extraChapterSetting = GetExtraChapterSetting();
            req.m_dData = extraChapterSetting;
            req.Send(ExtraMessageTimeOut);            
        }
    }

    /// <summary>
    /// Maps each saved extra chapter name to its "version" number and omits chapters without one.
    /// Returns null, not an empty map, when nothing is saved. Each saved value must be a
    /// dictionary, and a non-numeric version makes int.Parse throw.
    /// </summary>
    public static Dictionary<string, int> GetExtraChapterSetting()
    {        
        Dictionary<string, object> extraChapterSettingInfo = SaveSlot.instance.GetDataDirctionary(SaveSlot.savetype.EXTRA_CHAPTER_SETTING_LIST);

        if (extraChapterSettingInfo != null)
        {            
            Dictionary<string, int> param = new Dictionary<string, int>();
            Dictionary<string, object> chapterContent = null;
            int version = 0;
            foreach (KeyValuePair<string, object> item in extraChapterSettingInfo)
            {
                chapterContent = (Dictionary<string, object>)item.Value;
                if (chapterContent.ContainsKey("version"))
                {
                    version = int.Parse(chapterContent["version"].ToString());
                    param.Add(item.Key, version);
                }                
            }

            return param;
        }
        return null;
    }

    /// <summary>
    /// Packs the editor's level fields into one dictionary for upload; it is not gated on the
    /// session state.
    /// </summary>
    public static void UploadLevelData(ConstructLevelInfo info, string chapterName, string stageName, string stagePrice, string stageDifficulty)
    {
        UUploadLevel req = new UUploadLevel();
        req.m_sChapterName = chapterName;
        req.m_sStageName = stageName;
        Dictionary<string, object> levelData = new Dictionary<string, object>();
        levelData.Add("GroundWidth", info.GroundWidth);
        levelData.Add("GroundHeight", info.GroundHeight);
        levelData.Add("Backgrounds", info.Backgrounds);
        levelData.Add("BGM", info.BGM);
        levelData.Add("MainCamera", info.MainCamera);
        levelData.Add("Dir", info.Dir);
        levelData.Add("GameClass", info.GameClass);
        levelData.Add("TileIndex", info.TileIndex);
        levelData.Add("SpecialData", info.SpecialData);
        levelData.Add("SlotStatus", info.SlotStatus);
        levelData.Add("ArrowAmount", info.ArrowAmount);
        levelData.Add("Others", info.Others);

        req.m_dData = levelData;        
        // Price and difficulty arrive as text; a non-numeric string throws FormatException before
        // anything is sent.
        req.m_iGold = int.Parse(stagePrice);
        req.m_iDifficulty = int.Parse(stageDifficulty);
        req.Send(NormalMessageTimeOut);
    }

    public static void GetEditLevel(string levelID)
    {
        UEditLevel req = new UEditLevel();
        req.LevelID = levelID;
        req.Send(NormalMessageTimeOut);
    }

    public static void GetEditLevelList()
    {
        UEditLevelList req = new UEditLevelList();
        req.Send(NormalMessageTimeOut);
    }

    public static void UploadEditLevelData(string sLevelData)
    {
        UUploadEditLevel req = new UUploadEditLevel();
        req.m_sLevelData = sLevelData;
        req.Send(NormalMessageTimeOut);
    }

    public delegate void NetWorkErrorCallBack();
    public enum ErrorType
    {
        NoNetWorkConnection,
        NoServerConnection,
        NoStoreConnection,
    }

    /// <summary>
    /// Powers of two, so the values can be combined with | into the mask CheckNetWork tests.
    /// </summary>
    public enum NetWorkType
    {
        Internet = 1,
        Store = 1<<1,
        Server = 1<<2,
    }
}
