/*
 * Runs the extra-stage friends leaderboard as a small state machine in which each state has a
 * page, shown by a broadcast when the state is entered and hidden when it is left. Start registers
 * event listeners and asks for the friend list. While bReLoad is set, Update checks network,
 * Facebook and server-session status every frame to choose LOGIN, LOADING or FAIL, and it retries
 * the friend-score request on a countdown. When the friend list arrives, ShowLeaderboardInfo
 * spawns one row per entry in ranked order. Rows still missing a picture go into two dictionaries
 * that the SHOW state polls every frame.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Leaderboard_ExtraStage : MonoBehaviour
{
    /// <summary>
    /// Set in the inspector and applied through the TestDebugState context menu entry.
    /// </summary>
    public LeaderboardState debugState;
    
    /// <summary>
    /// Starts as NONE, the enum's first member, so the first SetState call always gets past
    /// CheckCanEnter and LeaveState broadcasts nothing.
    /// </summary>
    private LeaderboardState currState;
    /// <summary>
    /// obj and objRank hold the row that began a send request until SendCallBack reads and clears
    /// them, so only one pending send is tracked at a time.
    /// </summary>
    GameObject obj;
    string objRank;
    /// <summary>
    /// While true, Update keeps polling status and retrying. It is cleared when the list arrives,
    /// when no data is reported, or when the retries run out.
    /// </summary>
    private bool bReLoad = true;
    public enum LeaderboardState
    {
        NONE,
        LOGIN,
        LOADING,
        FAIL,
        SHOW,
        DATA_ERROR,
    }

    [ContextMenu("TestDebugState")]
    void Test()
    {
        SetState(debugState);
    }

    private bool bInit;
    /// <summary>
    /// Guarded so that it runs once. It is called from Start and from OnGetFriendScoreInExtraStage,
    /// so the grid is found even if that event comes before Start.
    /// </summary>
    void Init()
    {
        if (bInit)
        {
            return;
        }
        SetState(LeaderboardState.LOADING);
        bInit = true;
        uiGrid = GetComponentInChildren<UIGrid>();
    }

    private CountDownTime workerCheckLeaderboard;
    /// <summary>
    /// Counts the GetFriendScoreInExtraStage broadcasts made on ticks where
    /// workerCheckLeaderboard.DoWork returns true.
    /// </summary>
    private int checkTimes;
    void Start()
    {
        Init();
        workerCheckLeaderboard = new CountDownTime(3, 4);
        // With the checkTimes <= 1 test in Update, tick one broadcasts (0→1), tick two broadcasts
        // (1→2), and tick three switches to FAIL.
        checkTimes = 0;

        // Each listener added here has a matching removal in OnDestroy with the same delegate, so
        // any new listener needs a removal there too.
        Telmeno.EventManager.AddEventListener(gameObject, "GetFriendScoreInExtraStage", OnGetFriendScoreInExtraStage);
        Telmeno.EventManager.AddEventListener(gameObject, "GetSendFriendInExtraStage", OnGetSendFriendInExtraStage);
        Telmeno.EventManager.AddEventListener(gameObject, "ShowNoDataInExtraStage", ShowNoDataInExtraStage);
        Telmeno.EventManager.AddEventListener(gameObject, "FBDialogYesNo-Yes", OnFBDialogYes);
        Telmeno.EventManager.AddEventListener(gameObject, "GetFriendListResponse", GetFriendListResponse);

        Telmeno.EventManager.AddEventListener(gameObject, "SetExtraLeaderboardStateFail", SetExtraLeaderboardStateFail);

        // The reply comes back through the GetFriendListResponse listener registered above.
        Telmeno.EventManager.Broadcast("GetFriendListRequest", gameObject, true);
        Telmeno.EventManager.Broadcast("SetTipVisible", gameObject, true);
    }

    void OnDestroy()
    {
        Telmeno.EventManager.RemoveEventListener(gameObject, "GetFriendScoreInExtraStage", OnGetFriendScoreInExtraStage);
        Telmeno.EventManager.RemoveEventListener(gameObject, "GetSendFriendInExtraStage", OnGetSendFriendInExtraStage);
        Telmeno.EventManager.RemoveEventListener(gameObject, "ShowNoDataInExtraStage", ShowNoDataInExtraStage);
        Telmeno.EventManager.RemoveEventListener(gameObject, "FBDialogYesNo-Yes", OnFBDialogYes);
        Telmeno.EventManager.RemoveEventListener(gameObject, "GetFriendListResponse", GetFriendListResponse);
        Telmeno.EventManager.RemoveEventListener(gameObject, "SetExtraLeaderboardStateFail", SetExtraLeaderboardStateFail);
    }

    bool SetExtraLeaderboardStateFail(string eventID, Object origSource, bool paramBool, string paramString, object[] paramEX)
    {
        SetState(LeaderboardState.FAIL);
        return true;
    }

    /// <summary>
    /// Leaves before entering, so the old page is hidden before the new one is shown. currState is
    /// updated last because LeaveState reads it. Example: going from LOADING to SHOW broadcasts
    /// ShowLeaderboardLoadingPage_All false, then ShowFriendDataPage_All true.
    /// </summary>
    void SetState(LeaderboardState nextState)
    {
        if (CheckCanEnter(nextState))
        {
            LeaveState(nextState);
            EnterState(nextState);
            currState = nextState;
        }
    }

    /// <summary>
    /// Makes repeated calls for the current state do nothing, such as Update asking for LOADING on
    /// every frame. A call for NONE while in NONE still passes.
    /// </summary>
    bool CheckCanEnter(LeaderboardState nextState)
    {
        //not none, and using same state != nextState
        if ((currState != LeaderboardState.NONE) && (currState == nextState))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// The LOADING page broadcast passes this component as its source, while the other cases pass
    /// gameObject.
    /// </summary>
    void EnterState(LeaderboardState nextState)
    {
        switch (nextState)
        {
            case LeaderboardState.NONE:
                break;

            case LeaderboardState.LOGIN:
                Telmeno.EventManager.Broadcast("ShowLoginPage_All", gameObject, true);
                break;

            case LeaderboardState.LOADING:
                Telmeno.EventManager.Broadcast("ShowLeaderboardLoadingPage_All", this, true);
                break;

            case LeaderboardState.SHOW:
                Telmeno.EventManager.Broadcast("ShowFriendDataPage_All", gameObject, true);
                break;

            case LeaderboardState.FAIL:
                Telmeno.EventManager.Broadcast("ShowFailedPage_All", gameObject, true);
                break;
            case LeaderboardState.DATA_ERROR:
                Telmeno.EventManager.Broadcast("ShowLeaderboardNoData_All", gameObject, true);
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Hides the page of the state being left, chosen from currState.
    /// </summary>
    void LeaveState(LeaderboardState nextState)
    {
        switch (currState)
        {
            case LeaderboardState.NONE:
                break;
            case LeaderboardState.LOGIN:
                Telmeno.EventManager.Broadcast("ShowLoginPage_All", gameObject, false);
                break;

            case LeaderboardState.LOADING:
                Telmeno.EventManager.Broadcast("ShowLeaderboardLoadingPage_All", this, false);
                break;

            case LeaderboardState.SHOW:
                Telmeno.EventManager.Broadcast("ShowFriendDataPage_All", gameObject, false);
                break;

            case LeaderboardState.FAIL:
                Telmeno.EventManager.Broadcast("ShowFailedPage_All", gameObject, false);
                break;
            case LeaderboardState.DATA_ERROR:
                Telmeno.EventManager.Broadcast("ShowLeaderboardNoData_All", gameObject, false);
                break;
            default:
                break;
        }
    }

    void UpdateState()
    {
        switch (currState)
        {
            case LeaderboardState.NONE:
                break;

            case LeaderboardState.LOGIN:
                break;

            case LeaderboardState.LOADING:
                break;

            case LeaderboardState.SHOW:
                // Only the SHOW state does per-frame work: it retries friend pictures that were
                // not ready when their rows were spawned.
                if (waitPictureLoading.Count > 0)
                {
                    // Works on a copy because removing entries from waitPictureLoading while
                    // enumerating it would throw InvalidOperationException.
                    var tempPictureLoading = new Dictionary<string, string>(waitPictureLoading);
                    if (tempPictureLoading != null && tempPictureLoading.Count > 0)
                    {
                        foreach( var pl in tempPictureLoading )
                        {
                            object[] spres = new object[1];
                            var picture = FBMgr.instance.GetFriendPicture(pl.Value);
                            if (picture != null)
                            {
                                spres[0] = picture;
                                if(waitGameObjectList.ContainsKey( pl.Value ))
                                {
                                    Telmeno.EventManager.SendObjectEvent(waitGameObjectList[pl.Value], "SetFriendPicture", gameObject, true, string.Empty, spres);
                                    Telmeno.EventManager.SendObjectEvent(waitGameObjectList[pl.Value], "ShowHeadLoading", gameObject, false);
                                }
                                
                                // The entry is dropped once a picture exists, even if no row is
                                // stored for that fbid. Entries without a picture stay and are
                                // tried again next frame.
                                waitPictureLoading.Remove(pl.Key);
                            }
                        }
                    }
                }
                break;

            case LeaderboardState.FAIL:
                break;


            case LeaderboardState.DATA_ERROR:
                break;

            default:
                break;
        }
    }

    void Update()
    {
        UpdateState();

        if (bReLoad)
        {
            //start game => show loading page (leave from main menu), get all info.
            if (HttpHandler.instance && HttpHandler.instance.CheckNetwork())
            {
                // The >= USABLE test depends on the enum order of ServerSessionState. It is looser
                // than the PLAYING check in OnGetFriendScoreInExtraStage.
                if (FB.IsLoggedIn && (FB.UserId != string.Empty) && (FBMgr.instance.GetCurrState() == FBMgr.FB_State.PLAYING) && (ServerSessionMgr.GetCurrState() >= ServerSessionMgr.ServerSessionState.USABLE))
                {
                    // Repeated every frame while waiting, and CheckCanEnter makes the repeats
                    // no-ops.
                    SetState(LeaderboardState.LOADING);
                    if (workerCheckLeaderboard.DoWork())
                    {
                        Debug.Log("aa checkTimes: " + checkTimes);
                        if (checkTimes <= 1)
                        {
                            checkTimes++;
                            Telmeno.EventManager.Broadcast("GetFriendScoreInExtraStage", gameObject);
                        }
                        else
                        {
                            SetState(LeaderboardState.FAIL);
                            bReLoad = false;
                        }
                    }
                    // Returning here skips the tip check below for as long as this branch is
                    // taken.
                    return;
                }
                else
                {
                    // These session errors show FAIL but leave bReLoad set, so polling goes on and
                    // a later frame can move the state away from FAIL.
                    if (ServerSessionMgr.GetCurrState() == ServerSessionMgr.ServerSessionState.INIT_FAIL ||
                        ServerSessionMgr.GetCurrState() == ServerSessionMgr.ServerSessionState.ERROR||
                        ServerSessionMgr.GetCurrState() == ServerSessionMgr.ServerSessionState.VERSION_ERROR ||
                         ServerSessionMgr.GetCurrState() == ServerSessionMgr.ServerSessionState.NETWORK_ERROR)
                    {
                        SetState(LeaderboardState.FAIL);
                        return;
                    }
                    else
                    {
                        if (!FB.IsLoggedIn)
                        {
                            SetState(LeaderboardState.LOGIN);
                            return;
                        }
                        else
                        {
                            // When the session is PLAYING but the Facebook checks above failed, no
                            // branch changes the state on this frame.
                            if (ServerSessionMgr.GetCurrState() != ServerSessionMgr.ServerSessionState.PLAYING)
                            {
                                SetState(LeaderboardState.LOADING);
                                return;
                            }
                        }
                    }
                }

            }
            else
            {
                // Reached when there is no HttpHandler instance or CheckNetwork reports no
                // network, and it is re-applied every frame.
                SetState(LeaderboardState.LOGIN);
            }
        }
        
        // Disable the tip
        if (lastUserObject != null)
        {
            if (IsUserVisible(lastUserObject))
            {
                Telmeno.EventManager.Broadcast("SetTipVisible", gameObject, false);
            }
        }
    }

    /// <summary>
    /// Only moves to LOADING. Update's polling then decides what comes next while bReLoad is still
    /// set.
    /// </summary>
    bool OnFBDialogYes(string eventID, object origSource, bool paramBool, string paramString, object[] paramEX)
    {
        //in login page, if login success, reload.
        SetState(LeaderboardState.LOADING);
        return true;
    }

    bool ShowNoDataInExtraStage(string eventID, object origSource, bool paramBool, string paramString, object[] paramEX)
    {
        SetState(LeaderboardState.DATA_ERROR);
        // Stops Update's polling so the no-data page stays up.
        bReLoad = false;
        return true;
    }

    bool OnGetFriendScoreInExtraStage(string eventID, object origSource, bool paramBool, string paramString, object[] paramEX)
    {
        // Init runs here in case this event arrives before Start.
        Init();
        // Requires the session to be exactly PLAYING. Any other status shows LOGIN.
        if (FB.IsLoggedIn && (FB.UserId != string.Empty) && (FBMgr.instance.GetCurrState() == FBMgr.FB_State.PLAYING) && (ServerSessionMgr.GetCurrState() == ServerSessionMgr.ServerSessionState.PLAYING))
        {
            // A true result only moves the state to LOADING. The leaderboard data itself arrives
            // later through GetFriendListResponse.
            if (ServerSessionMgr.GetFriendScoreInExtra())
            {
                SetState(LeaderboardState.LOADING);
                DebugMenu.AddDebugMessage("GetFriendScoreInExtraStage Success!");
                //search all friends info, show in leaderboard;
            }
            else
            {
                SetState(LeaderboardState.FAIL);
            }
        }
        else
        {
            SetState(LeaderboardState.LOGIN);
        }

        return true;
    }

    //receive tournament server data request, and build friend leaderboand in extra stage
    bool GetFriendListResponse(string eventID, object origSource, bool paramBool, string paramString, object[] paramEX)
    {
        SetState(LeaderboardState.SHOW);
        // Stops Update's polling so the SHOW state is not replaced by LOADING on the next frame.
        bReLoad = false;
        ShowLeaderboardInfo(paramEX);
        return true;
    }

    /// <summary>
    /// paramEX is expected to hold ArrayLists of dictionaries that each have fb_id and score. Ranks
    /// run on across all lists: lists of 2 and 3 entries give ranks 1 to 5. int.Parse throws on a
    /// score that is not an integer. Reposition runs once, after every row has been spawned.
    /// </summary>
    void ShowLeaderboardInfo(object[] paramEX)
    {
        int nCurrRank = 1;
        lastUserObject = null;

        foreach (ArrayList leaderboardAI in paramEX)
        {
            foreach (IDictionary leaderboard in leaderboardAI)
            {
                string rankFriend_fbid;
                string rankFriend_name;
                int rankFriend_score;
                rankFriend_fbid = leaderboard["fb_id"].ToString();
                rankFriend_name = FBMgr.instance.GetFriendName(rankFriend_fbid);
                rankFriend_score = int.Parse(leaderboard["score"].ToString());
                SpawnUser(rankFriend_fbid, nCurrRank.ToString(), rankFriend_name, rankFriend_score);
                nCurrRank++;
            }

        }     
        uiGrid.Reposition();
    }
    bool OnGetSendFriendInExtraStage(string eventID, object origSource, bool paramBool, string paramString, object[] paramEX)
    {
        // The source must be a GameObject. The text of its first child UILabel is passed to
        // SendReq and is later saved by SendCallBack.
        obj = (GameObject)origSource;
        objRank = paramString;
        UILabel label = obj.GetComponentInChildren<UILabel>();
        FBMgr.instance.SendReq(FBUtil.FB_RequestType.energy, SendCallBack, label.text);
        return true;
    }
    void SendCallBack(FBResult result)
    {
        // Unlocking happens before the error check, so it is done on every callback.
        NGUICameraLocker.UnlockFacebook();
        if (result.Error != null)
        {
            Debug.LogError(result.Error);
            return;
        }
        var dict = Facebook.MiniJSON.Json.Deserialize(result.Text) as Dictionary<string, object>;

        object resultValue;
        // Defaults to request, so a reply holding none of the three keys is treated as a sent
        // request.
        FBResultType resultType = FBResultType.request;
        if (dict.TryGetValue("request", out resultValue))
        {
            resultType = FBResultType.request;
        }
        else if (dict.TryGetValue("cancelled", out resultValue))
        {
            resultType = FBResultType.canelled;
        }
        else if (dict.TryGetValue("error", out resultValue))
        {
            resultType = FBResultType.error;
        }
        if (resultType == FBResultType.request)
        {
            UILabel a = obj.GetComponentInChildren<UILabel>();
            string fbid = System.Convert.ToString(SaveSlot.instance.GetData(SaveSlot.savetype.SEND_FRIEND_ENERGY));
            // A stored "0" is treated as an empty list. Otherwise the new label text is joined
            // with a pipe: stored "A" plus label "B" saves "A|B".
            if (fbid != "0")
            {
                fbid = fbid + "|" + a.text;
            }
            else
            {
                fbid = a.text;
            }
            SaveSlot.instance.SaveData(SaveSlot.savetype.SEND_FRIEND_ENERGY, fbid);

            // The rank is appended to the event name, so only listeners registered under that
            // suffixed name respond. Rank "3" broadcasts HideSendButton3.
            Telmeno.EventManager.Broadcast("HideSendButton" + objRank, gameObject, true);
            Telmeno.EventManager.Broadcast("ShowSendOver" + objRank, gameObject, true);
        }
        // Cleared so that the next send request begins with no leftover row.
        obj = null;
        objRank = null;
    }
    

    /// <summary>
    /// Rows go under the grid when one was found, and otherwise under this object. Nothing is
    /// spawned if userDataObj is null.
    /// </summary>
    void SpawnUser(string fbid, string rank, string userName, int levelScore)
    {
        GameObject gameObject_Parent;
        if (uiGrid != null)
        {
            gameObject_Parent = uiGrid.gameObject;
        }
        else
        {
            gameObject_Parent = this.gameObject;
        }
        if (userDataObj != null)
        {
            // This local shadows the component's gameObject property, which is why the sender
            // below is written as this.gameObject.
            GameObject gameObject = EventToUISpawner.SpawnUI(userDataObj, gameObject_Parent, null, null, null, false);
            // Only the first rank swaps the rank mark for the crown.
            if (rank == "1")
            {
                Telmeno.EventManager.SendObjectEvent(gameObject, "SetExtraRankMark", this.gameObject, false);
                Telmeno.EventManager.SendObjectEvent(gameObject, "SetExtraRankCrown", this.gameObject, true);
            }
            Telmeno.EventManager.SendObjectEvent(gameObject, "SetFriendName", this.gameObject, true, userName);
            Telmeno.EventManager.SendObjectEvent(gameObject, "SetFriendScore", this.gameObject, true, levelScore.ToString());
            Telmeno.EventManager.SendObjectEvent(gameObject, "SetFriendRank", this.gameObject, true, rank);

            object[] spres = new object[1];
            var picture = FBMgr.instance.GetFriendPicture(fbid);
            if (picture != null)
            {
                spres[0] = picture;
                Telmeno.EventManager.SendObjectEvent(gameObject, "SetFriendPicture", this.gameObject, true, string.Empty, spres);
                Telmeno.EventManager.SendObjectEvent(gameObject, "ShowHeadLoading", this.gameObject, false);
            }
            else
            {
                Telmeno.EventManager.SendObjectEvent(gameObject, "SetFriendPicture", this.gameObject, false, string.Empty, spres);
                Telmeno.EventManager.SendObjectEvent(gameObject, "ShowHeadLoading", this.gameObject, true);
                // waitPictureLoading is keyed by rank, so each row has its own entry.
                // waitGameObjectList is keyed by fbid, so if an fbid repeats, only the latest row
                // is kept.
                if (waitPictureLoading.ContainsKey(rank))
                {
                    waitPictureLoading[rank] = fbid;
                }
                else
                {
                    waitPictureLoading.Add(rank, fbid);
                }

                if (waitGameObjectList.ContainsKey(fbid))
                {
                    waitGameObjectList[fbid] = gameObject;
                }
                else
                {
                    waitGameObjectList.Add(fbid, gameObject);
                }
            }

            // Tracks the most recently spawned row for the tip check in Update.
            lastUserObject = gameObject;
        }
    }

    /// <summary>
    /// Returns the visibility of the first child UIWidget named UserScore, or false if there is
    /// none.
    /// </summary>
    bool IsUserVisible(GameObject gameObject)
    {
        var widgets = gameObject.GetComponentsInChildren<UIWidget>();
        foreach (var widget in widgets)
        {
            if(widget.gameObject.name == "UserScore")
            {
                return widget.isVisible;
            }
        }
        return false;
    }

    /// <summary>
    /// Records which of the keys request, cancelled or error was found in a send-request reply.
    /// </summary>
    public enum FBResultType
    {
        request,
        error,
        canelled
    }

    /// <summary>
    /// Maps rank to fbid for rows whose picture is still missing, and is polled in the SHOW state.
    /// </summary>
    private Dictionary<string, string> waitPictureLoading = new Dictionary<string, string>();
    /// <summary>
    /// Maps fbid to its spawned row, so a picture loaded later can be sent to the right row.
    /// </summary>
    private Dictionary<string, GameObject> waitGameObjectList = new Dictionary<string, GameObject>();
    public GameObject userDataObj;
    /// <summary>
    /// Found by Init among the children. If it is null, ShowLeaderboardInfo's Reposition call
    /// throws.
    /// </summary>
    private UIGrid uiGrid;
    private GameObject lastUserObject;
}
