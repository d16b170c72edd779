using UnityEngine;

//1.一分钟确认一次日期有无变更 // 2.半秒确认一次网络连接连通性 // 3.一分钟向服务器获取FB朋友资料
 
public class CountDownManager : MonoBehaviour
{
    private float m_fRepeatCheckDate = 60f; //1.一分钟确认一次日期有无变更 
    private float m_fCheckConnectionTime = 0.5f; //2.半秒确认一次网络连接连通性
    private float m_fGetFbReqSeconds = 60f;
    private float m_fRepeatCheckSyncStage = 600f; //3.十分钟确认一次是否需要送关卡
    private float m_fRepeatCheckSyncLog = 30f; //5.半分钟向服务器更新金币log 
    /// <summary>
    /// When init has failed, the server state is reset once per this many seconds.
    /// </summary>
    private float m_fCheckServer = 60f; //return to mainmenu
    /// <summary>
    /// 14400 s is 4 hours.
    /// </summary>
    private float m_fCheckVersion = 14400f; //4小时

    /// <summary>
    /// Minimum wall-clock gap between resyncs triggered by app resume.
    /// </summary>
    private int interval_time = 60; // in seconds

    private bool isInit = false;
    private CountDownTime workerCheckDate = null;
    private CountDownTime workerCheckConnection = null;
    private CountDownTime workerGetFbReq = null;
    private CountDownTime workerCheckSyncStage = null;
    private CountDownTime workerCheckSyncLog = null;
    private CountDownTime workerCheckServer = null;
    private CountDownTime workerCheckVersion = null;

    /// <summary>
    /// True until the first resume inside MainMenu, which syncs without waiting.
    /// </summary>
    private bool isSync = true;
    private System.DateTime syncTime;

    public static bool isShowVersionUpdate = true;

    void Start()
    {
        this.init();

        Telmeno.EventManager.AddEventListener(this.gameObject, "ChangeFbReqTime", this.ChangeFbReqTime);
    }

    void OnDestroy()
    {
        Telmeno.EventManager.RemoveEventListener(this.gameObject, "ChangeFbReqTime", this.ChangeFbReqTime);
    }

    bool ChangeFbReqTime(string eventID, object origSource, bool paramBool, string paramString, object[] paramEX)
    {
        this.workerGetFbReq.ExectWork(10f);

        return true;
    }

    private void init()
    {
        this.workerCheckDate = new CountDownTime(m_fRepeatCheckDate, m_fRepeatCheckDate);
        this.workerCheckConnection = new CountDownTime(m_fCheckConnectionTime, m_fCheckConnectionTime);
        // Only the FB request worker (1) and the coin log worker (20) get a first argument that
        // differs from their interval.
        this.workerGetFbReq = new CountDownTime(1f, m_fGetFbReqSeconds);
        this.workerCheckSyncStage = new CountDownTime(m_fRepeatCheckSyncStage, m_fRepeatCheckSyncStage);
        this.workerCheckSyncLog = new CountDownTime(20f, m_fRepeatCheckSyncLog);
        this.workerCheckServer = new CountDownTime(m_fCheckServer, m_fCheckServer);
        this.workerCheckVersion = new CountDownTime(m_fCheckVersion, m_fCheckVersion);
        this.isSync = true;

        this.isInit = true;
    }

    private void OnApplicationPause(bool pause)
    {
        // Only resume matters; pausing does nothing.
        if (pause) return;
        
        //pause false , resume
        if (this.isSync)
        {
            // If the resume is outside MainMenu, isSync stays true and the next resume tries
            // again.
            if (Application.loadedLevelName == "MainMenu")
            {
                this.syncData();
                this.syncTime = System.DateTime.Now;
                this.isSync = false;
            }
        }
        else
        {
            // syncTime is set only once the first sync has happened; before that it is the default
            // MinValue.
            if (this.syncTime != System.DateTime.MinValue)
            {
                System.TimeSpan ts = System.DateTime.Now.Subtract(this.syncTime);
                // For example, a resume 45 s after the last sync is skipped, and one at 60 s or
                // later resyncs.
                if (ts.TotalSeconds >= this.interval_time)
                {
                    if (Application.loadedLevelName == "MainMenu")
                    {
                        this.syncData();
                        this.syncTime = System.DateTime.Now;
                    }
                }
            }
        }        
    }

    private void Update()
    {
        if (!this.isInit)
        {
            this.init();
            return;
        }

        // One-shot flags: each server response is handled once and then cleared.
        if (ServerSessionMgr.m_bGetALLLevelData == true)
        {
            AccMgr.instance.SetSyncData(true);
            ServerSessionMgr.m_bGetALLLevelData = false;
        }
        //resume, if get server data
        if (ServerSessionMgr.m_bGetFriendLevel == true)
        {
            ServerSessionMgr.m_bGetFriendLevel = false;
            FBMgr.instance.m_bGetFriendPicture = false;
        }

        //1.一分钟确认一次日期有无变更 
        if (this.workerCheckDate != null && this.workerCheckDate.DoWork())
        {
            this.checkDate();
        }

        //2.半秒确认一次网络连接连通性 
        if (this.workerCheckConnection != null && this.workerCheckConnection.DoWork())
        {
            if (HttpHandler.instance != null)
            {
                HttpHandler.instance.checkNetworkStatus();
            }
        }

        //main menu and (purchasing
        if (Application.loadedLevelName == "MainMenu")
        {
            if (PurchaseManager.IsBuying() == false)
            {
                this.doSomething();
            }
        }
        else if (PuzzleGameF.Instance != null)
        {
            if ((PuzzleGameF.Instance.currState == PuzzleGameF.GameState.Lose) ||
                (PuzzleGameF.Instance.currState == PuzzleGameF.GameState.Result))
            {
                if (PurchaseManager.IsBuying() == false)
                {
                    this.doSomething();
                }
            }
        }
    }

    private void doSomething()
    {
        //3.一分钟向服务器获取FB朋友资料
        if (FB.IsLoggedIn)
        {
            if (FBMgr.instance != null)
            {
                // Depends on the enum order: any state after LOGIN_FINISH counts.
                if (FBMgr.instance.GetCurrState() > FBMgr.FB_State.LOGIN_FINISH)
                {
                    if (this.workerGetFbReq != null && this.workerGetFbReq.DoWork())
                    {
                        FBMgr.instance.GetReq();
                    }
                }
            }
        }

        //十分钟同步一次关卡资料
        if (this.workerCheckDate != null && this.workerCheckSyncStage.DoWork())
        {
            this.syncData();
        }

        //5.半分钟向服务器更新金币log 
        if (this.workerCheckSyncLog != null && this.workerCheckSyncLog.DoWork())
        {
            ServerSessionMgr.AsyncLogCoin();
        }

        //4.每4小时获取一次Version
        if (this.workerCheckVersion != null && this.workerCheckVersion.DoWork())
        {
            // Re-arms the update prompt before each periodic version check.
            isShowVersionUpdate = true;
            ServerSessionMgr.CheckSystemVersion();
        }

        // After init failure, the worker periodically puts the session back to the error state so
        // login is checked again.
        if (ServerSessionMgr.GetCurrState() == ServerSessionMgr.ServerSessionState.INIT_FAIL)
        {
            //set back to login check
            if (this.workerCheckServer != null && this.workerCheckServer.DoWork())
            {
                ServerSessionMgr.SetErrorState();
            }
        }
        else if (ServerSessionMgr.GetCurrState() == ServerSessionMgr.ServerSessionState.VERSION_ERROR)
        {
            if (this.workerCheckVersion != null && this.workerCheckVersion.DoWork())
            {
                ServerSessionMgr.CheckSystemVersion();
            }
        }
    }

    private void syncData()
    {
        this.checkSyncAllLevel();
        this.checkSyncFriendLevel();

        if (FB.IsLoggedIn)
        {
            // FB.UserId can be empty even when FB.IsLoggedIn is true; GetReq is skipped then.
            if (FB.UserId != string.Empty)
            {
                FBMgr.instance.GetReq();
            }
        }
    }

    private void checkDate()
    {
        // "0" means no date is stored yet. Otherwise the string is parsed with the current
        // culture, and a string that cannot be parsed throws FormatException.
        string playTime = System.Convert.ToString(SaveSlot.instance.GetData(SaveSlot.savetype.PLAY_TIME));

        if (playTime != "0")
        {
            System.DateTime oDate = System.Convert.ToDateTime(playTime);
            System.DateTime nDate = System.DateTime.Today;

            int dt = System.DateTime.Compare(oDate, nDate);

            // A stored date before today means the day has rolled over. Today's date is stored and
            // the per-day SEND_FRIEND_ENERGY record is cleared.
            if (dt < 0)
            {
                SaveSlot.instance.SaveData(SaveSlot.savetype.PLAY_TIME, nDate.ToString());
                SaveSlot.instance.DelData(SaveSlot.savetype.SEND_FRIEND_ENERGY);
            }
        }
    }

    private void checkSyncAllLevel()
    {
        // Depends on the enum order: any state at or past SERVERSESSION_SUCCEED.
        if (ServerSessionMgr.GetCurrState() >= ServerSessionMgr.ServerSessionState.SERVERSESSION_SUCCEED)
        {
            ServerSessionMgr.GetAllLevelData();
        }
    }

    private void checkSyncFriendLevel()
    {
        if (ServerSessionMgr.GetCurrState() >= ServerSessionMgr.ServerSessionState.SERVERSESSION_SUCCEED)
        {
            if (FBMgr.instance.GetCurrState() >= FBMgr.FB_State.GET_FRIEND_PICTURE)
            {
                // No request is sent for an empty friend list.
                if ((FBMgr.instance.AllFriendsID != null) && (FBMgr.instance.AllFriendsID.Count > 0))
                {
                    //allfriend exist
                    UAllFriendLevelRequest requestMsg = new UAllFriendLevelRequest();
                    requestMsg.m_sFriendList = FBMgr.instance.AllFriendsID;
                    requestMsg.Send(ServerSessionMgr.MessageTimeOut);
                }
            }
        }
    }  
}
