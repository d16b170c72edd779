/*
 * Drives the Facebook session as a state machine whose current and next states live in FBMgr:
 * init, login check, profile and own-picture fetch, friend-list fetch, then PLAYING. Each Update
 * acts on the current state and may set a next state. At the end of Update the current state is
 * replaced by the next one. Graph API callbacks only set FBMgr flags, or send a state back for a
 * retry, and Update polls those flags to move on. Event listeners added in Start and removed in
 * OnDestroy handle login, logout, mail counts, picture reloads and photo sharing. Friend pictures
 * load in coroutines limited by a shared static counter.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Facebook;
using Facebook.MiniJSON;

public class FacebookConnect : MonoBehaviour 
{
	/// <summary>
	/// loadImage waits only while loadImgCount is above this value. With the count at 3, a waiting
	/// download proceeds and raises it to 4, so up to four image downloads run at once.
	/// </summary>
	private const int maxLoadImgSameTime = 3;
	/// <summary>
	/// Single-slot picture request set by GetPic. While it is true, Update in PLAYING calls
	/// RequestFBPic for GetPicFBID each frame, and loadImage clears it when that id's download
	/// ends.
	/// </summary>
	public static bool bGetPic = false;
	public static string GetPicFBID = string.Empty;
	/// <summary>
	/// Static count of image downloads in progress, shared by every instance's coroutines.
	/// </summary>
	static int loadImgCount = 0;
	public int years;

	/// <summary>
	/// Texture to share, kept here until OnTakeScreenShot encodes it. isHelp picks which analytics
	/// event that share logs.
	/// </summary>
	static Texture2D takePhotoPicture = null;
	static bool isHelp = false;

	/// <summary>
	/// An earlier texture is destroyed only when it is a different object, so passing the stored
	/// texture again keeps it alive.
	/// </summary>
	static public void SetPhoto(Texture2D photo, bool help = false)
	{
		if (takePhotoPicture != null && takePhotoPicture != photo)
		{
			DestroyImmediate(takePhotoPicture);
		}
		takePhotoPicture = photo;
		isHelp = help;
	}

	static public void ClearPhoto()
	{
		DestroyImmediate(takePhotoPicture);
	}

	/// <summary>
	/// Called from Update in the INIT state. OnInitComplete later sets FBMgr.isInited, which the
	/// LOGIN state waits for.
	/// </summary>
	private void CallFBInit()
	{
		FB.Init(this.OnInitComplete, this.OnHideUnity);
	}

	private void OnInitComplete()
	{
		this.enabled = true;
		Debug.Log("FB.Init completed: Is user logged in? " + FB.IsLoggedIn);
		FBMgr.instance.isInited = true;
		
		FB.ActivateApp();
		
		this.CallGetAuthResponse();
	}
	
	private void OnHideUnity(bool isGameShown)
	{
		Debug.Log("Is game showing? " + isGameShown);
	}
	
	private void CallGetAuthResponse()
	{

	}
	
	private void Callback(FBResult result) 
	{
		if (result.Error != null)
		{
		}
	}
	
	void Awake()
	{
	}
	
	/// <summary>
	/// Ids whose image download has started and not yet ended; RequestFBPic checks it to avoid
	/// duplicate downloads.
	/// </summary>
	HashSet<string> loadingFBPic = new HashSet<string>();
	/// <summary>
	/// Each listener here has a matching removal in OnDestroy, so the two lists must be changed
	/// together.
	/// </summary>
	void Start () 
	{
		Telmeno.EventManager.AddEventListener(this.gameObject, "FacebookLogin", OnFacebookLogin);
		Telmeno.EventManager.AddEventListener(this.gameObject, "FacebookLogOut", OnFacebookLogout);
		Telmeno.EventManager.AddEventListener(this.gameObject, "FacebookMgrAccept", OnFacebookMgrAccept);
		Telmeno.EventManager.AddEventListener(this.gameObject, "SetMailNum", OnSetMailNum);
		Telmeno.EventManager.AddEventListener(this.gameObject, "OnReLoadPicture", OnReLoadPicture);
		Telmeno.EventManager.AddEventListener(this.gameObject, "PhotoShareConfirm", OnTakeScreenShot);
		Telmeno.EventManager.AddEventListener(this.gameObject, "CalTotalMailNum", OnCalTotalMailNum);
	}
	
	void OnDestroy()
	{
		Telmeno.EventManager.RemoveEventListener(this.gameObject, "FacebookLogin", OnFacebookLogin);
		Telmeno.EventManager.RemoveEventListener(this.gameObject, "FacebookLogOut", OnFacebookLogout);
		Telmeno.EventManager.RemoveEventListener(this.gameObject, "FacebookMgrAccept", OnFacebookMgrAccept);
		Telmeno.EventManager.RemoveEventListener(this.gameObject, "SetMailNum", OnSetMailNum);
		Telmeno.EventManager.RemoveEventListener(this.gameObject, "OnReLoadPicture", OnReLoadPicture);
		Telmeno.EventManager.RemoveEventListener(this.gameObject, "PhotoShareConfirm", OnTakeScreenShot);
		Telmeno.EventManager.RemoveEventListener(this.gameObject, "CalTotalMailNum", OnCalTotalMailNum);
	}

	/// <summary>
	/// Returns false without opening the login panel when the network check fails or the user is
	/// already logged in.
	/// </summary>
	bool OnFacebookLogin(string eventID, object origSource, bool paramBool, string paramString, object[] paramEX)
	{
		if(!ServerSessionMgr.CheckNetWork(7, false)) return false;
		if(FBMgr.instance.CheckLogin()) return false;
		Telmeno.EventManager.Broadcast("LoadFacebookPanel", this.gameObject, true, string.Empty, null, Vector2.zero);
		return true;
	}

	/// <summary>
	/// FBMgr is logged out and cleared only when logged in, but the friend markers and pictures are
	/// hidden in every case.
	/// </summary>
	bool OnFacebookLogout(string eventID, object origSource, bool paramBool, string paramString, object[] paramEX)
	{
		if(FBMgr.instance.CheckLogin())
		{
			FBMgr.instance.Logout();
			FBMgr.instance.ClearAllTempData();
		}		
		// Builds the event names SetFriendAtLevel0 to SetFriendAtLevel2 and HideFriendAtLevel0 to
		// HideFriendAtLevel2.
		for (int i = 0; i < 3; ++i)
		{
			Telmeno.EventManager.Broadcast("SetFriendAtLevel" + i, this.gameObject, false, string.Empty, null, Vector2.zero);
			Telmeno.EventManager.Broadcast("HideFriendAtLevel" + i, this.gameObject, false, string.Empty, null, Vector2.zero);
		}
		Telmeno.EventManager.Broadcast("HideAllFriendPicture", this.gameObject, false, string.Empty, null, Vector2.zero);
		return true;
	}

	bool OnSetMailNum(string eventID, object origSource, bool paramBool, string paramString, object[] paramEX)
	{
		Debug.Log("xxx OnSetMailNum");
		// The total request count is sent as the string parameter, which the label event uses as
		// its text.
		Telmeno.EventManager.Broadcast("SetMailNumLabel", gameObject, true, SaveSlot.instance.GetTotalReqCount().ToString(), null, Vector2.zero);
		return true;
	}

	bool OnFacebookMgrAccept(string eventID, object origSource, bool paramBool, string paramString, object[] paramEX)
	{
		FBMgr.instance.DelAcceptReq();
        // The recount event is sent before SetMailNum, which reads the total through
        // GetTotalReqCount.
        Telmeno.EventManager.Broadcast("CalTotalMailNum", this, true, string.Empty, null, Vector2.zero);
		Telmeno.EventManager.Broadcast("SetMailNum", this, true, string.Empty, null, Vector2.zero);
		Telmeno.EventManager.Broadcast("ChangeFbReqTime", this, true, string.Empty, null, Vector2.zero);
		return true;
	}

	/// <summary>
	/// The Facebook id arrives in the string parameter slot. The reload also fetches the friend's
	/// name.
	/// </summary>
	bool OnReLoadPicture(string eventID, object origSource, bool paramBool, string fbID, object[] paramEX)
	{
		RequestFBPic(fbID, true);
		return true;
	}

	bool OnCalTotalMailNum(string eventID, object origSource, bool paramBool, string paramString, object[] paramEX)
	{
		if (SaveSlot.instance != null)
		{
			SaveSlot.instance.CalTotalReq();
		}
		return true;
	}

	bool OnTakeScreenShot(string eventID, object origSource, bool paramBool, string fbID, object[] paramEX)
	{
		// Needs SetPhoto to have stored a texture first; it is encoded before the network check.
		byte[] imagebytes = takePhotoPicture.EncodeToPNG();

		if(ServerSessionMgr.CheckNetWork(1, false))
		{
			if(FBMgr.instance.CheckLogin())
			{
				if (isHelp)
				{
					APAnalytics.LogAskHelpPhotoShare(Application.loadedLevelName);
				}
				else
				{
					APAnalytics.LogPhotoShare(Application.loadedLevelName);
				}

				string strGameName = ConversationTextManager.GetText("GameName", true);

				WWWForm paramArray = new WWWForm();
				paramArray.AddBinaryData("image", imagebytes, "InteractiveConsole.png");
				paramArray.AddField("link", "apps.facebook.com/" + FB.AppId);
				// Takes the share message from the scene object named PhotoShareLabel, which must
				// exist while sharing.
				UILabel label = GameObject.Find("PhotoShareLabel").GetComponent<UILabel>();
				paramArray.AddField("message", label.text + " \n Play Now: https://apps.facebook.com/the_lost_kids/");
				FB.API("me/photos", Facebook.HttpMethod.POST, TakeScreenShotCallback, paramArray); 
				// The success dialog opens as soon as the request is sent. TakeScreenShotCallback
				// only logs the actual result.
				DialogSystem.RequestDialog("DialogOK", ConversationTextManager.GetText("ShareSuccess", true), "PhotoShareCancel", string.Empty, new string[0]);
			}
			else 
			{
				// When not logged in, the share turns into a FacebookLogin event, which opens the
				// login panel.
				Telmeno.EventManager.Broadcast("FacebookLogin", null, true, string.Empty, null, Vector2.zero);
			}
		}
		return true;
	}

	/// <summary>
	/// Ids already in loadingFBPic start no second download. An id leaves the set once its image
	/// download ends, whether it succeeds or fails. Always returns null.
	/// </summary>
	UnityEngine.Texture RequestFBPic(string fbID, bool getName = false)
	{
		bool loading = loadingFBPic.Contains(fbID);

		if (!loading)
		{
			if (loading && loadImgCount <= 0)
			{
			}
			else
			{
				loadingFBPic.Add(fbID);
			}
			// Asks the Graph picture endpoint for a 128 by 128 square image.
			string url = "http://graph.facebook.com/" + fbID + "/picture?" + "type=square" + "&width=128&height=128";
			StartCoroutine(loadImage(fbID, url));

			if (getName)
			{
				url = "http://graph.facebook.com/"+fbID + "?fields=name";
				// The name comes through a separate request and coroutine and is not counted
				// against the image download limit.
				StartCoroutine(loadName(fbID, url));
			}
		}
		return null;
	}

	/// <summary>
	/// Waits one frame at a time while too many downloads run. The counter goes up before the
	/// request and down after it ends, on success and on error.
	/// </summary>
	IEnumerator loadImage(string fbid, string url)
	{
		while (loadImgCount > maxLoadImgSameTime)
		{
			yield return 0;
		}
		loadImgCount ++;
		WWW www = new WWW(url);
		yield return www;
		
		if (www.error == null)
		{
			// Clearing bGetPic for the requested id stops Update from requesting it again and lets
			// GetPic accept a new id.
			if (fbid == GetPicFBID)
			{
				bGetPic = false;
			}

			FBMgr.instance.SetFriendPicture(fbid,  www.texture);
			if (loadingFBPic.Contains(fbid))
			{
				loadingFBPic.Remove(fbid);
			}
		}
		else
		{
			if (fbid == GetPicFBID)
			{
				bGetPic = false;
			}
			loadingFBPic.Remove(fbid);
		}
		loadImgCount --;
	}

	/// <summary>
	/// Parses the JSON reply and passes the "name" value to FBMgr when present. On a request error
	/// nothing is set.
	/// </summary>
	IEnumerator loadName(string fbid, string url)
	{
		WWW www = new WWW(url);
		yield return www;

		if (www.error == null)
		{
			Dictionary<string, object> responseObject =
				Json.Deserialize(www.text) as Dictionary<string, object>;
			
			List<object> friends = new List<object>();
			
			object name;
			if (responseObject.TryGetValue ("name", out name))
			{
				FBMgr.instance.SetFriendName(fbid,  (String)name);
			}
		}
	}

	void OnGUI()
	{		
		if(ServerSessionMgr.m_bFbIdChange){
			GUILayout.Label("FBID error");
		}
	}

	/// <summary>
	/// On pause, FBMgr's temporary data is cleared; resuming does nothing here.
	/// </summary>
	void OnApplicationPause(bool pause)
	{
		if (pause && FBMgr.instance != null)
		{
			FBMgr.instance.ClearTempData();
		}
	}

	void LoginCallback(FBResult result)
	{
		FbDebug.Log("call login: " + FB.UserId);
		// Sets the current state directly, not the next state that Update copies.
		FBMgr.instance.SetCurrtState(FBMgr.FB_State.LOGIN);
	}

	/// <summary>
	/// On error while still waiting, the state goes back to GET_FRIEND_LIST so Update sends the
	/// request again on a later frame, with no retry limit. On success the flag polled by
	/// WAIT_GET_FRIEND_LIST is set.
	/// </summary>
	void GetFriendcallback(FBResult result)
	{
		if (result.Error != null)
		{
			Debug.LogError(result.Error);
			if (FBMgr.instance.GetCurrState() == FBMgr.FB_State.WAIT_GET_FRIEND_LIST)
			{
				FBMgr.instance.SetNextState(FBMgr.FB_State.GET_FRIEND_LIST);
			}
			return;
		}
		Debug.Log("aa friends data: " + result.Text);
		FBUtil.DeserializeJSONFriends(result.Text);
		FBMgr.instance.m_bGetFriendList = true;
	}

	/// <summary>
	/// Same retry pattern for the profile: on error, WAIT_GET_PROFILE returns to GET_PROFILE. On
	/// success, m_bGetProfile releases the wait state.
	/// </summary>
	void GetProfilecallback(FBResult result)
	{
		if (result.Error != null)
		{
			Debug.LogError(result.Error);
			if (FBMgr.instance.GetCurrState() == FBMgr.FB_State.WAIT_GET_PROFILE)
			{
				FBMgr.instance.SetNextState(FBMgr.FB_State.GET_PROFILE);
			}
			return;
		}
		Debug.Log(result.Text);
		FBMgr.instance.m_bGetProfile = true;
		FBUtil.DeserializeJSONProfile(result.Text);
	}

	void GetPictureCallback(FBResult result)
	{
		if (result.Error != null)
		{
			Debug.LogError(result.Error);
			return;
		}
		FBUtil.GetPicture(result.Texture);
		// The player's own picture is stored under their own user id, alongside friends' pictures.
		FBMgr.instance.SetFriendPicture(FB.UserId,  result.Texture);
	}

	void TakeScreenShotCallback(FBResult result)
	{
		if (result.Error != null)
		{
			Debug.LogError(result.Error);
			return;
		}
		Debug.Log("Success share!!");
	}

	void Update()
	{
		if (FBMgr.instance != null)
		{
			ShowDebugLog();
			// INIT is checked apart from the chain below. It starts FB.Init and schedules LOGIN.
			if (FBMgr.instance.GetCurrState() == FBMgr.FB_State.INIT)
			{
				CallFBInit();
				FBMgr.instance.SetNextState(FBMgr.FB_State.LOGIN);
			}
            
			if (FBMgr.instance.GetCurrState() == FBMgr.FB_State.LOGIN)
			{
				// Stays in LOGIN until init has completed and the user is logged in; this loop
				// does not start the login itself.
				if (FBMgr.instance.isInited && FBMgr.instance.CheckLogin())
				{					
					FBMgr.instance.SetNextState(FBMgr.FB_State.LOGIN_FINISH);
				}
			}
			else if (FBMgr.instance.GetCurrState() == FBMgr.FB_State.LOGIN_FINISH)
			{
				GlobalValue.facebookLoginFlag = true;
				FBMgr.instance.SetNextState(FBMgr.FB_State.GET_PROFILE);
			}
			else if (FBMgr.instance.GetCurrState() == FBMgr.FB_State.GET_PROFILE)
			{
				if (FBMgr.instance.CheckLogin())
				{
					// The profile and own picture are requested together, but only the profile
					// reply moves the state on. If not logged in, GET_PROFILE is retried every
					// frame.
					FB.API("/me?fields=id,name,gender,birthday", Facebook.HttpMethod.GET, GetProfilecallback);	
					FB.API("/me/picture?type=square&width=128&height=128", Facebook.HttpMethod.GET, GetPictureCallback);
					FBMgr.instance.SetNextState(FBMgr.FB_State.WAIT_GET_PROFILE);
				}
			}
			else if (FBMgr.instance.GetCurrState() == FBMgr.FB_State.WAIT_GET_PROFILE)
			{				
				if (FBMgr.instance.m_bGetProfile)
				{
					if (FBMgr.instance.CheckLogin())
					{
						//user registed
						string x_id = CommonFunc.getIntGuidString();
						APAnalytics.Gender sex = APAnalytics.Gender.UNKNOWN;
						// Only the exact string "female" maps to FEMALE. Any other value,
						// including empty, maps to MALE.
						if (FBMgr.instance.m_sgender == "female")
						{
							sex = APAnalytics.Gender.FEMALE;
						}
						else
						{
							sex = APAnalytics.Gender.MALE;
						}
						DateTime birthday;
						// The parse result is ignored. If parsing fails, birthday keeps the
						// default DateTime value.
						DateTime.TryParse(FBMgr.instance.m_sbrithday, CultureInfo.InvariantCulture, DateTimeStyles.None, out birthday);
						APAnalytics.LogUser( x_id, sex, birthday);
					 }					
					FBMgr.instance.SetNextState(FBMgr.FB_State.GET_FRIEND_LIST);
					// Resetting the flag makes a later pass through WAIT_GET_PROFILE wait for a
					// fresh reply.
					FBMgr.instance.m_bGetProfile = false;
				}
			}
			else if (FBMgr.instance.GetCurrState() == FBMgr.FB_State.GET_FRIEND_LIST)
			{
				if (FBMgr.instance.CheckLogin())
				{
					// The query limits the friend list to 200 entries.
					FB.API("/v2.1/me?fields=id,name,friends.limit(200).fields(name,id,picture)", Facebook.HttpMethod.GET, GetFriendcallback);
					FBMgr.instance.SetNextState(FBMgr.FB_State.WAIT_GET_FRIEND_LIST);
				}
			} 
			else if (FBMgr.instance.GetCurrState() == FBMgr.FB_State.WAIT_GET_FRIEND_LIST)
			{
				if (FBMgr.instance.m_bGetFriendList)
				{
					FBMgr.instance.SetNextState(FBMgr.FB_State.GET_FRIEND_PICTURE);
					FBMgr.instance.m_bGetFriendList = false;
				}
			} 
			else if (FBMgr.instance.GetCurrState() == FBMgr.FB_State.GET_FRIEND_PICTURE)
			{
				// Waits for m_bGetFriendPicture and the server's friend level data; neither is set
				// in this class.
				if (FBMgr.instance.m_bGetFriendPicture && ServerSessionMgr.m_FriendLevelData != null)
				{
					FBMgr.instance.SetNextState(FBMgr.FB_State.WAIT_GET_FRIEND_PICTURE);
					FBMgr.instance.m_bGetFriendPicture = false;
				}
			}
			else if (FBMgr.instance.GetCurrState() == FBMgr.FB_State.WAIT_GET_FRIEND_PICTURE)
			{
				// Moves straight to PLAYING and raises m_bGetDataFinish, which the PLAYING block
				// turns into a single GetFbDataFinish broadcast.
				FBMgr.instance.SetNextState(FBMgr.FB_State.PLAYING);
				FBMgr.instance.m_bGetDataFinish = true;
			}
			// Copies the next state into the current one, so the new state is handled on the
			// following frame.
			if (FBMgr.instance.GetCurrState() != FBMgr.instance.GetNextState())
			{
				FBMgr.instance.SetCurrtState(FBMgr.instance.GetNextState());
			}
		}
		
		if (FBMgr.instance.GetCurrState() == FBMgr.FB_State.PLAYING) 
		{
			if (FacebookConnect.bGetPic)
			{
				RequestFBPic(GetPicFBID);
			} 
			if (FBMgr.instance.m_bGetDataFinish)
			{
				Telmeno.EventManager.Broadcast("GetFbDataFinish", this, true, null, null, Vector2.zero);
				FBMgr.instance.m_bGetDataFinish = false;
			}
		}
	}

	/// <summary>
	/// Toggles the debug log on Space, or on four touches that are all in the top sixth of the
	/// screen while at least one ends. On a 1200-pixel-high screen, every touch needs y above 1000.
	/// </summary>
	void ShowDebugLog()
	{
		bool bCondition = (Input.GetKeyDown(KeyCode.Space));
		{
			if (Input.touchCount == 4)
			{
				bool bAllPosSet = true;
				bool bSetPhase = false;
				foreach (Touch touch in Input.touches)
				{
					bAllPosSet &= (touch.position.y / Screen.height) > (5f / 6f);
					bSetPhase |= ((touch.phase == TouchPhase.Ended) || (touch.phase == TouchPhase.Canceled));
				}
				if (bAllPosSet && bSetPhase)
				{
					bCondition = true;
				}
			}
		}
		if (bCondition)
		{
			ServerSessionUpdate.bShowDebugLog = !ServerSessionUpdate.bShowDebugLog;
		}
	}

	public void GetReq()
	{
		FBMgr.instance.GetReq();
	}

	/// <summary>
	/// Requests pictures for at most the first 30 friends. Each entry must be a dictionary with a
	/// string "fb_id".
	/// </summary>
	public void GetFriendPictureFromFB(ArrayList friends)
	{	
		int count = friends.Count;
		const int max_count = 30;
		if (count > max_count) count = max_count;
		for (int i = 0; i < count; i++)
		{			
			DebugMenu.AddDebugMessage("friends.Count: " + friends.Count + ", i = " + i);
			IDictionary friend = (IDictionary)(friends[i]);
			string fbid = (string)friend["fb_id"];
			RequestFBPic(fbid);
		}	
	}

	/// <summary>
	/// Only one id can be pending. It returns false while bGetPic is set, and the caller must try
	/// again after loadImage clears it.
	/// </summary>
	public static bool GetPic(string fbid)
	{
		if (!bGetPic)
		{
			bGetPic = true;
			GetPicFBID = fbid;
			return true;
		}
		return false;
	}
}
