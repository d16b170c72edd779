/*
 * Keeps the game's Facebook session data in one lazily created shared instance and handles game
 * requests sent between friends. GetReq fetches pending requests and hands them to
 * FBUtil.DeserializeJSONReqs, which stores them in the save slot. DelAcceptReq later accepts the
 * entries the player selected: it removes each stored entry, applies gifts through broadcast
 * events or MoneyMgr, and sends replies for ask-type entries. Outgoing requests pass through
 * SendReq, which builds the JSON data payload and the localized message, and then SendAskReq,
 * which opens the dialog and locks the camera until SendCallbackAppRequest unlocks it. Friend IDs,
 * names and pictures filled in by FBUtil are cached here, along with login-flow states.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Facebook;
using Facebook.MiniJSON;
using fastJSON;
public class FBMgr
{
    /// <summary>
    /// Steps of the login and data-loading flow; this class only stores them through the getters
    /// and setters, and callers move the flow forward.
    /// </summary>
    public enum FB_State
    {
        IDLE = 0,
        INIT,
        LOGIN,
        LOGIN_FINISH,
        GET_PROFILE,
        WAIT_GET_PROFILE,
        GET_FRIEND_LIST,
        WAIT_GET_FRIEND_LIST,
        GET_FRIEND_PICTURE,
        WAIT_GET_FRIEND_PICTURE,
        PLAYING,
    }

  
    /// <summary>
    /// Backing field for the instance property, created on first access.
    /// </summary>
    private static FBMgr m_instance;
    public FB_State m_currstate = FBMgr.FB_State.IDLE;
    public FB_State m_nextstate = FBMgr.FB_State.IDLE;
    /// <summary>
    /// Set by SetCurrtState to the state being replaced.
    /// </summary>
    public FB_State m_prvstate = FBMgr.FB_State.IDLE;
    public bool m_bLogin = false;
    public bool m_bFirstLoginOpen = false;
    public bool m_bGetProfile = false;
    public bool m_bGetFriendList = false;
    public bool m_bGetFriendPicture = false;
    public bool m_bGetDataFinish = false;
    /// <summary>
    /// "-1" marks no known user; ClearAllTempData resets it to this value.
    /// </summary>
    public string m_sFbId = "-1";
    public string m_sFbName = string.Empty;
    /// <summary>
    /// Cap on stored incoming requests; DeserializeJSONReqs saves a new request only while the
    /// saved count is below it.
    /// </summary>
    public int m_FbReqLimit = 50;
    public int m_GiftReqLimit = 50;
    public string m_sgender;
    public string m_sbrithday;
    public Texture m_spicture = null;
    /// <summary>
    /// Friend IDs in insertion order, kept alongside AllFriendsName by SetFriendName and
    /// FBUtil.DeserializeJSONFriends.
    /// </summary>
    public ArrayList AllFriendsID = new ArrayList();
    public Dictionary<string, string> AllFriendsName = new Dictionary<string,string>();
    public Dictionary<string, Texture> AllFriendsPicture = new Dictionary<string, Texture>();
    public bool isInited = false;
    public bool isInitFail = false;
    public static bool useOverride = false;
    public static  string overridePicPath = "http://pictures.example:8080";
    
    /// <summary>
    /// Mail entry objects chosen for acceptance; DelAcceptReq expects each one to carry a fbmsginfo
    /// component on itself or a child.
    /// </summary>
    public List<UnityEngine.GameObject> dellist = new List<GameObject>();
    
    /// <summary>
    /// Walks every selected entry: the stored request is removed first, and then its JSON data
    /// decides the effect. Gifts take effect at once. Ask requests only collect sender IDs, and the
    /// replies are sent after the loop.
    /// </summary>
    public void DelAcceptReq()
    {
        List<string> reqLifeList = new List<string>();
        List<string> reqenergyList = new List<string>();
        List<string> reqUnlockKeyList = new List<string>();
        List<string> reqUnlockList = new List<string>();


        if (dellist.Count > 0)
        {
            foreach (GameObject item in dellist)
            {
                fbmsginfo info = item.GetComponentInChildren<fbmsginfo>();
                // Removal happens before parsing, so an entry whose data is unreadable or has an
                // unknown reqtype is still dropped.
                DelAcceptRequest(info.m_id);

                Dictionary<string, object> dicData = Json.Deserialize(info.m_data) as Dictionary<string, object>;
                if (dicData != null)
                {
                    if (dicData.ContainsKey("reqtype"))
                    {
                        string reqtype = dicData["reqtype"].ToString();
                        switch (reqtype)
                        {
                            // A friend asked for energy; senders are gathered so that one energy
                            // request goes back to all of them, joined with commas, e.g.
                            // "111,222".
                            case "ask_energy":
                                reqenergyList.Add(info.m_fromFBId);
                                break;
                            case "energy":
                                Telmeno.EventManager.Broadcast("RecoverPlayerLife", null, true, string.Empty, null, Vector2.zero);
                                break;
                            // Each unlock reply needs its own key, so sender IDs and keys go into
                            // two parallel lists at matching indexes.
                            case "ask_unlock":
                                if (dicData.ContainsKey("unlockkey"))
                                {
                                    string skey = dicData["unlockkey"].ToString();
                                    reqUnlockKeyList.Add(info.m_fromFBId);
                                    reqUnlockList.Add(skey);
                                }
                                break;
                            case "unlock":
                                if (dicData.ContainsKey("unlockkey"))
                                {
                                    string skey = dicData["unlockkey"].ToString();

                                    // The event receives the sender and the key as a two-element
                                    // object array.
                                    object[] puzzleType = {info.m_fromFBId,skey};
                                    Telmeno.EventManager.Broadcast("UnlockChapterFriend", null, true, string.Empty, puzzleType, Vector2.zero);
                                }
                                break;
                            case "hint":
                                if (dicData.ContainsKey("addHints"))
                                {
                                    string addvalue = dicData["addHints"].ToString();
                                    Telmeno.EventManager.Broadcast("AddHints", null, true, addvalue, null, Vector2.zero);
                                }
                                break;
                            case "arrow":
                                if (dicData.ContainsKey("addArrows"))
                                {
                                    string addvalue = dicData["addArrows"].ToString();
                                    Telmeno.EventManager.Broadcast("AddArrows", null, true, addvalue, null, Vector2.zero);
                                }
                                break;
                            case "coin":
                                if (dicData.ContainsKey("addCoins"))
                                {
                                    string addcoin = dicData["addCoins"].ToString();
                                    // The amount is passed on as the string read from the request
                                    // data.
                                    MoneyMgr.Add(addcoin, MoneyType.SYSTEM, true);
                                }
                                break;
                            case "skip":
                                if (dicData.ContainsKey("addSkips"))
                                {
                                    string addskip = dicData["addSkips"].ToString();
                                    Telmeno.EventManager.Broadcast("AddSkipToken", null, true, addskip, null, Vector2.zero);
                                }
                                break;
                
                        }
                    }
                }

            }
        }

        if (reqLifeList.Count > 0)
        {
            SendReq(FBUtil.FB_RequestType.life, new FacebookDelegate(SendCallbackAppRequest), string.Join(",", reqLifeList.ToArray()));
        }
        // One request covers every energy asker; SendAskReq splits the comma-joined string back
        // into the recipient array.
        if (reqenergyList.Count > 0)
        {
            SendReq(FBUtil.FB_RequestType.energy, new FacebookDelegate(SendCallbackAppRequest), string.Join(",", reqenergyList.ToArray()));
        }

        if (reqUnlockKeyList.Count > 0)
        {
            // Unlock replies are sent one per sender, because each carries that sender's key in
            // its data payload.
            for (int i = 0; i < reqUnlockKeyList.Count; i++)
            {
                SendReq(FBUtil.FB_RequestType.unlock, new FacebookDelegate(SendCallbackAppRequest), reqUnlockKeyList[i], reqUnlockList[i]);
            }
        }

    }
    /// <summary>
    /// Counts as logged in only when the SDK reports a login and the user ID is longer than two
    /// characters; an empty ID fails.
    /// </summary>
    public bool CheckLogin()
    {
        if (FB.IsLoggedIn && FB.UserId != string.Empty && FB.UserId.Length > 2)
            return true;

        return false;
    }
    public void Logout()
    {
        FB.Logout();
    }

    #region Send Req

    /// <summary>
    /// Default callback for outgoing requests: it releases the camera lock taken in SendAskReq,
    /// then logs any error.
    /// </summary>
    private void SendCallbackAppRequest(FBResult result)
    {
        NGUICameraLocker.UnlockFacebook();
        SendCallBack(result);
    }

    void SendCallBack(FBResult result)
    {
        if (result.Error != null)
        {

            Debug.LogError(result.Error);
            return;
        }
    }
    #endregion


    /// <summary>
    /// Removes the entry with this ID from the local save slot under FB_REQ; the server copy is not
    /// touched here.
    /// </summary>
    public void DelAcceptRequest(string m_id)
    {
        SaveSlot.instance.DelData(SaveSlot.savetype.FB_REQ, m_id);
       
    }
    void Update()
    {

    }
    void Awake()
    {

    }
    /// <summary>
    /// Fetches the user's pending app requests, only when logged in; GetRequestCallBack parses the
    /// reply.
    /// </summary>
    public void GetReq()
    {
        if (CheckLogin())
        {
            FB.API("/me/apprequests", Facebook.HttpMethod.GET, new FacebookDelegate(GetRequestCallBack));
        }

    }
    /// <summary>
    /// Deletes a Graph object on the server by ID. Nothing happens when not logged in, and the
    /// callback may be null.
    /// </summary>
    public void DelReq(string id, FacebookDelegate delcallback = null)
    {
        if (CheckLogin())
        {
            Debug.Log("FB DELETE:" + id);
            FB.API(id, Facebook.HttpMethod.DELETE, delcallback);
        }
    }

    #region Get Req
    /// <summary>
    /// On success the raw JSON goes to DeserializeJSONReqs, which stores new requests, and then two
    /// events ask for the mail count to be recalculated and shown. Errors are only logged.
    /// </summary>
    void GetRequestCallBack(FBResult result)
    {
        if (result.Error != null)
        {
            Debug.Log(result.Error);
            return;
        }
        else
        {
            Debug.Log(result.Text);
            FBUtil.DeserializeJSONReqs(result.Text);
            Telmeno.EventManager.Broadcast("CalTotalMailNum", null, true, string.Empty, null, Vector2.zero);
            Telmeno.EventManager.Broadcast("SetMailNum", null, true, string.Empty, null, Vector2.zero);
        }
        
    }


    #endregion

    #region Del Req

    void DelRequestCallBack(FBResult result)
    {
        if (result.Error != null)
        {
            Debug.LogError(result.Error);
            return;
        }
        else
        {

            Debug.Log("DelRequestCallBack: " + result.Text);
        }

    }

    #endregion

    #region Send Req
    /// <summary>
    /// Comma-separated recipient and exclude strings are split into arrays, and null stays null.
    /// The camera is locked only after AppRequest returns. If it throws, the exception is logged
    /// and no lock is taken.
    /// </summary>
    private void SendAskReq(string SelectorMessage, string DirectRequestTo, List<object> SelectorFilters, string SelectorExcludeIds, int maxRecipients, string SelectorData, string SelectorTitle, FacebookDelegate reqcallback)
    {

        try
        {
            FB.AppRequest(
                message: SelectorMessage,
                to: DirectRequestTo == null ? null : DirectRequestTo.Split(','),
                filters: SelectorFilters,
                excludeIds: SelectorExcludeIds == null ? null : SelectorExcludeIds.Split(','),
                maxRecipients: maxRecipients,
                data: SelectorData,
                title: SelectorTitle,
                callback: reqcallback);
            NGUICameraLocker.LockFacebook();
        }
        catch (Exception exp)
        {
            Debug.LogWarning(exp);
        }
    }

    /// <summary>
    /// The data payload holds reqtype (the enum name), lettertype "1", unlockkey and msgtype.
    /// msgtype is the text key whose localized text becomes the message. A null callback falls back
    /// to SendCallbackAppRequest. The title stays empty and at most 50 recipients are allowed.
    /// </summary>
    public void SendReq(FBUtil.FB_RequestType reqtype, FacebookDelegate reqcallback, string directreq = null, string unlockkey = "")
    {
        if (reqcallback == null)
        {
            reqcallback = new FacebookDelegate(SendCallbackAppRequest);
        }

        string reqType = string.Empty;

        string selector_Title = string.Empty;
        string selector_Data = string.Empty;
        string orig_message = string.Empty;

        Dictionary<string, object> dicData = new Dictionary<string, object>();
        dicData.Add("reqtype", reqtype.ToString());
        dicData.Add("lettertype", "1");
        dicData.Add("unlockkey", unlockkey);
        fastJSON.JSONParamters serializeparam = new fastJSON.JSONParamters();
        // Null values are left out of the serialized payload.
        serializeparam.SerializeNullValues = false;
        

        // Sets the RequestUser override to the player's own name before any message text is looked
        // up.
        ConversationTextManager.SetOverrideText("RequestUser", FBMgr.instance.m_sFbName);
        // The two ask types share one text key, and so do the two gift types. For example, unlock
        // with key "3" sends data holding reqtype unlock, lettertype 1, unlockkey 3 and msgtype
        // MailBoxGetKey.
        switch (reqtype)
        {
            case FBUtil.FB_RequestType.ask_life:
                orig_message = ConversationTextManager.GetText("MailBoxGetRequestEnergy");
                dicData.Add("msgtype", "MailBoxGetRequestEnergy");
                reqType = orig_message;
                break;
            case FBUtil.FB_RequestType.life:
                orig_message = ConversationTextManager.GetText("MailBoxGetEnergy"); 
                dicData.Add("msgtype", "MailBoxGetEnergy");
                reqType = orig_message;
                break;
            case FBUtil.FB_RequestType.ask_energy:
                orig_message = ConversationTextManager.GetText("MailBoxGetRequestEnergy");
                dicData.Add("msgtype", "MailBoxGetRequestEnergy");
                reqType = orig_message;
           
                break;
            case FBUtil.FB_RequestType.energy:
                orig_message = ConversationTextManager.GetText("MailBoxGetEnergy");
                dicData.Add("msgtype", "MailBoxGetEnergy");
                reqType = orig_message;
               
                break;
            case FBUtil.FB_RequestType.ask_unlock:
                orig_message = ConversationTextManager.GetText("MailBoxGetRequestKey");
                dicData.Add("msgtype", "MailBoxGetRequestKey");
                reqType =orig_message;
                break;
            case FBUtil.FB_RequestType.unlock:
                orig_message = ConversationTextManager.GetText("MailBoxGetKey");
                dicData.Add("msgtype", "MailBoxGetKey");
                reqType = orig_message;
               
                break;
        }
        selector_Data = fastJSON.JSON.Instance.ToJSON(dicData, serializeparam);
        SendAskReq(reqType, directreq, null, null, 50, selector_Data, selector_Title, reqcallback);
    }

    #endregion
    /// <summary>
    /// Shared by all callers, including FBUtil, which writes parsed data into it.
    /// </summary>
    public static FBMgr instance
    {
        get
        {
            if (m_instance == null)
            {
                m_instance = new FBMgr();
            }
            return m_instance;
        }
    }

    public FBMgr.FB_State GetCurrState()
    {
        return this.m_currstate;
    }
    public FBMgr.FB_State GetNextState()
    {
        return this.m_nextstate;
    }
    public void SetNextState(FBMgr.FB_State nextstate)
    {
        this.m_nextstate = nextstate;
    }
    /// <summary>
    /// Saves the replaced state in m_prvstate before switching; setting the same state twice makes
    /// previous equal current.
    /// </summary>
    public void SetCurrtState(FBMgr.FB_State nextstate)
    {
        this.m_prvstate = this.m_currstate;
        this.m_currstate = nextstate;
    }
    /// <summary>
    /// Returns null for a null ID or an ID with no cached name.
    /// </summary>
    public string GetFriendName(string fbID)
    {
        if (fbID == null || AllFriendsName == null)
            return null;
        string name;
        AllFriendsName.TryGetValue(fbID, out name);
        return name;
    }
    /// <summary>
    /// When no picture is cached, broadcasts OnReLoadPicture with the ID and returns null for now,
    /// so callers must expect null until SetFriendPicture stores the texture.
    /// </summary>
    public Texture GetFriendPicture(string fbID)
    {
        if (fbID == null || AllFriendsPicture == null)
            return null;
        Texture tex;
        if (!AllFriendsPicture.TryGetValue(fbID, out tex))
        {
            Telmeno.EventManager.Broadcast("OnReLoadPicture", null, true, fbID, null, Vector2.zero);
        }
        return tex;
    }
    /// <summary>
    /// Adds the texture or replaces the one already cached for this ID.
    /// </summary>
    public void SetFriendPicture(string fbID, Texture tex)
    {
        if (AllFriendsPicture.ContainsKey(fbID))
            AllFriendsPicture[fbID] = tex;
        else
            AllFriendsPicture.Add(fbID, tex);
    }
    /// <summary>
    /// Only a new ID is appended to AllFriendsID; renaming a known friend leaves the ID list
    /// unchanged.
    /// </summary>
    public void SetFriendName(string fbID, string name)
    {
        if (AllFriendsName.ContainsKey(fbID))
            AllFriendsName[fbID] = name;
        else
        {
            AllFriendsID.Add(fbID);
            AllFriendsName.Add(fbID, name);
        }
    }
    /// <summary>
    /// Resets only the progress flags; cached friends and the user ID are kept.
    /// </summary>
    public void ClearTempData()
    {
        m_bGetProfile = false;
        m_bGetFriendList = false;
        m_bGetFriendPicture = false;
        m_bGetDataFinish = false;
    }

    /// <summary>
    /// Also empties the friend caches and resets the user ID to "-1", but m_bGetDataFinish keeps
    /// its value.
    /// </summary>
    public void ClearAllTempData()
    {
        m_bGetProfile = false;
        m_bGetFriendList = false;
        m_bGetFriendPicture = false;
        AllFriendsID.Clear();
        AllFriendsName.Clear();
        AllFriendsPicture.Clear();
        m_sFbId = "-1";
    }
    /// <summary>
    /// The link is built from the app ID, and the picture file depends on the challenge flag. The
    /// host is overridePicPath when useOverride is set and the path is non-empty, and the demo
    /// server IP otherwise. The post and the analytics log happen only when logged in.
    /// </summary>
    public void ShareHighScore()
    {
        string link = "https://apps.facebook.com/" + FB.AppId;
        string linkName = ConversationTextManager.GetText("GameName");
        string caption =  ConversationTextManager.GetText("FB_HIGH_SCORE_TITLE");
        string mapurl = string.Empty;
        if (GlobalValue.challengeFlag)
        {
            mapurl = "ChallengeIcon.png";
        }
        else
        {
            mapurl = "CandyIcon.png";
        }
        string picture = useOverride && overridePicPath != null && overridePicPath != string.Empty ? overridePicPath + "/" + mapurl : "http://" + UtilityConfig.DEMO_SERVER_IP + "/" + mapurl;
        if (CheckLogin())
        {
            FB.Feed(toId: string.Empty,
                link: link,
                linkName: linkName,
                linkCaption: string.Empty,
                linkDescription: caption,
                picture: picture,
                mediaSource: string.Empty,
                actionName: string.Empty,
                actionLink: string.Empty,
                reference: string.Empty);
            APAnalytics.LogShareToFB();
        }
    }
}
