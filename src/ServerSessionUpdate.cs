/*
 * Runs the client's server-session state machine and routes server replies and game events into
 * shared static state in ServerSessionMgr. Start pairs each server response ID with a response
 * class in MessageDispatcher and sends all of them to OnReceiveMsg, and it subscribes handlers to
 * named game events that OnDestroy removes again. Each frame Update calls UpdateState, which polls
 * static flags and requests a next state; when the current and next states differ, Update runs
 * LeaveState, commits the new state and runs EnterState, which sends the request that state waits
 * on. The handshake is one-way: OnReceiveMsg sets a ServerSessionMgr flag, and UpdateState
 * consumes and clears it as it advances, so a flag left set would make a later pass through that
 * state advance at once. Update also refreshes the Facebook login buttons every frame, and OnGUI
 * draws a debug overlay.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Telmeno;

/// <summary>
/// Its Update is what moves ServerSessionMgr from state to state, and every named-event handler is
/// registered against this component's gameObject.
/// </summary>
public class ServerSessionUpdate : MonoBehaviour {

	/// <summary>
	/// Static toggle for the OnGUI overlay, so any code can switch it without a reference to this
	/// component.
	/// </summary>
	public static bool bShowDebug;
	public static bool bShowDebugLog = true;

	/// <summary>
	/// Set to true by OnPressStart when the PressStart-Play event arrives; nothing in this class
	/// sets it back to false.
	/// </summary>
	public bool bPressStart = false;
	/// <summary>
	/// Seconds spent in CHECK_SERVER, summed from RealTime.deltaTime in UpdateState; reset to zero
	/// on entering CHECK_SERVER and when the 10-second limit fires.
	/// </summary>
	float checkservertimeout;
	/// <summary>
	/// Seconds summed from TimeManager.adaptedDeltaTime while ServerSessionMgr.m_bIniting is true;
	/// zeroed on entering WAIT_INIT and on every frame in which m_bIniting is false.
	/// </summary>
	float InitTimeOut;
	public static int m_updateChapterMax;
	/// <summary>
	/// Each response ID is registered twice. AddEventListener routes it to OnReceiveMsg, and
	/// RegisterClass names the D-class the dispatcher builds for it, which is what lets
	/// OnReceiveMsg branch on the runtime type. A new response needs both lines. It also needs its
	/// own branch in OnReceiveMsg, or it falls through to the final else, which calls
	/// HandleResponse.
	/// </summary>
	void Start () {		
		MessageDispatcher.AddEventListener((long)ServerMessageType.MESSAGE_ID_SYSTEM_REQUEST_RESPONSE, OnReceiveMsg);
        MessageDispatcher.RegisterClass((long)ServerMessageType.MESSAGE_ID_SYSTEM_REQUEST_RESPONSE,typeof(DSystem));
		
		MessageDispatcher.AddEventListener((long)ServerMessageType.MESSAGE_ID_GIFT_SYSTEM_REQUEST_RESPONSE, OnReceiveMsg);
        MessageDispatcher.RegisterClass((long)ServerMessageType.MESSAGE_ID_GIFT_SYSTEM_REQUEST_RESPONSE,typeof(DGiftSystem));
			
		MessageDispatcher.AddEventListener((long)ServerMessageType.MESSAGE_ID_ANNOUNCEMENT_REQUEST_RESPONSE, OnReceiveMsg);
        MessageDispatcher.RegisterClass((long)ServerMessageType.MESSAGE_ID_ANNOUNCEMENT_REQUEST_RESPONSE,typeof(DAnnouncement));
		
		MessageDispatcher.AddEventListener((long)ServerMessageType.MESSAGE_ID_GLOBAL_VARIABLE_REQUEST_RESPONSE, OnReceiveMsg);
        MessageDispatcher.RegisterClass((long)ServerMessageType.MESSAGE_ID_GLOBAL_VARIABLE_REQUEST_RESPONSE,typeof(DGlobalVariable));
		
		MessageDispatcher.AddEventListener((long)ServerMessageType.MESSAGE_ID_LOGIN_REQUEST_RESPONSE, OnReceiveMsg);
        MessageDispatcher.RegisterClass((long)ServerMessageType.MESSAGE_ID_LOGIN_REQUEST_RESPONSE,typeof(DLogin));		
		
		MessageDispatcher.AddEventListener((long)ServerMessageType.MESSAGE_ID_PLAYER_INFO_REQUEST_RESPONSE, OnReceiveMsg);
        MessageDispatcher.RegisterClass((long)ServerMessageType.MESSAGE_ID_PLAYER_INFO_REQUEST_RESPONSE,typeof(DPlayerInfoResponse));
		
		MessageDispatcher.AddEventListener((long)ServerMessageType.MESSAGE_ID_AVATAR_REQUEST_RESPONSE, OnReceiveMsg);
        MessageDispatcher.RegisterClass((long)ServerMessageType.MESSAGE_ID_AVATAR_REQUEST_RESPONSE,typeof(DAvatar));		
		
				
		MessageDispatcher.AddEventListener((long)ServerMessageType.MESSAGE_ID_GET_CURRENT_LEVEL_REQUEST_RESPONSE, OnReceiveMsg);
        MessageDispatcher.RegisterClass((long)ServerMessageType.MESSAGE_ID_GET_CURRENT_LEVEL_REQUEST_RESPONSE,typeof(DStageLevelResponse));
		
		MessageDispatcher.AddEventListener((long)ServerMessageType.MESSAGE_ID_GET_ALL_FRIEND_LEVEL_REQUEST_RESPONSE, OnReceiveMsg);
        MessageDispatcher.RegisterClass((long)ServerMessageType.MESSAGE_ID_GET_ALL_FRIEND_LEVEL_REQUEST_RESPONSE,typeof(DAllFriendLevelResponse));
		
		MessageDispatcher.AddEventListener((long)ServerMessageType.MESSAGE_ID_GET_LEVEL_RANK_REQUEST_RESPONSE, OnReceiveMsg);
        MessageDispatcher.RegisterClass((long)ServerMessageType.MESSAGE_ID_GET_LEVEL_RANK_REQUEST_RESPONSE,typeof(DLevelRankResponse));
		
		MessageDispatcher.AddEventListener((long)ServerMessageType.MESSAGE_ID_ALL_LEVEL_REQUEST_RESPONSE, OnReceiveMsg);
        MessageDispatcher.RegisterClass((long)ServerMessageType.MESSAGE_ID_ALL_LEVEL_REQUEST_RESPONSE,typeof(DAllLevel));
		
		MessageDispatcher.AddEventListener((long)ServerMessageType.MESSAGE_ID_GET_LEVEL_LIKE_RANK_REQUEST_RESPONSE, OnReceiveMsg);
        MessageDispatcher.RegisterClass((long)ServerMessageType.MESSAGE_ID_GET_LEVEL_LIKE_RANK_REQUEST_RESPONSE,typeof(DGetLevelLikeRank));
		
		MessageDispatcher.AddEventListener((long)ServerMessageType.MESSAGE_ID_UPDATE_LEVEL_LIKE_RANK_REQUEST_RESPONSE, OnReceiveMsg);
        MessageDispatcher.RegisterClass((long)ServerMessageType.MESSAGE_ID_UPDATE_LEVEL_LIKE_RANK_REQUEST_RESPONSE,typeof(DUpdateLevelLikeRank));
		
		MessageDispatcher.AddEventListener((long)ServerMessageType.MESSAGE_ID_UPDATE_CHAPTER_UNLOCK_REQUEST_RESPONSE, OnReceiveMsg);
        MessageDispatcher.RegisterClass((long)ServerMessageType.MESSAGE_ID_UPDATE_CHAPTER_UNLOCK_REQUEST_RESPONSE,typeof(DChapterUnlock));
		
		MessageDispatcher.AddEventListener((long)ServerMessageType.MESSAGE_ID_GET_EXTRA_LEVEL_RANK_REQUEST_RESPONSE, OnReceiveMsg);
        MessageDispatcher.RegisterClass((long)ServerMessageType.MESSAGE_ID_GET_EXTRA_LEVEL_RANK_REQUEST_RESPONSE,typeof(DExtraRank));
		
		MessageDispatcher.AddEventListener((long)ServerMessageType.MESSAGE_ID_LOG_EVENT_REQUEST_RESPONSE, OnReceiveMsg);
        MessageDispatcher.RegisterClass((long)ServerMessageType.MESSAGE_ID_LOG_EVENT_REQUEST_RESPONSE,typeof(DLogEventResponse));
		
		MessageDispatcher.AddEventListener((long)ServerMessageType.MESSAGE_ID_CHARGE_APPLE_REQUEST_RESPONSE, OnReceiveMsg);
        MessageDispatcher.RegisterClass((long)ServerMessageType.MESSAGE_ID_CHARGE_APPLE_REQUEST_RESPONSE,typeof(DChargeApple));
		
		MessageDispatcher.AddEventListener((long)ServerMessageType.MESSAGE_ID_CHECK_TICKET_APPLE_REQUEST_RESPONSE, OnReceiveMsg);
        MessageDispatcher.RegisterClass((long)ServerMessageType.MESSAGE_ID_CHECK_TICKET_APPLE_REQUEST_RESPONSE,typeof(DCheckTicketApple));
		
		MessageDispatcher.AddEventListener((long)ServerMessageType.MESSAGE_ID_CHARGE_GOOGLE_PLAY_REQUEST_RESPONSE, OnReceiveMsg);
        MessageDispatcher.RegisterClass((long)ServerMessageType.MESSAGE_ID_CHARGE_GOOGLE_PLAY_REQUEST_RESPONSE,typeof(DChargeGooglePlay));

		MessageDispatcher.AddEventListener((long)ServerMessageType.MESSAGE_ID_CHECK_TICKET_GOOGLE_PLAY_REQUEST_RESPONSE, OnReceiveMsg);
        MessageDispatcher.RegisterClass((long)ServerMessageType.MESSAGE_ID_CHECK_TICKET_GOOGLE_PLAY_REQUEST_RESPONSE,typeof(DCheckTicketGooglePlay));

		MessageDispatcher.AddEventListener((long)ServerMessageType.MESSAGE_ID_CHEAT_COMMANDS_REQUEST_RESPONSE, OnReceiveMsg);
        MessageDispatcher.RegisterClass((long)ServerMessageType.MESSAGE_ID_CHEAT_COMMANDS_REQUEST_RESPONSE,typeof(DCheat));
		
		MessageDispatcher.AddEventListener((long)ServerMessageType.MESSAGE_ID_RANDOM_LEVEL_REQUEST_RESPONSE, OnReceiveMsg);
        MessageDispatcher.RegisterClass((long)ServerMessageType.MESSAGE_ID_RANDOM_LEVEL_REQUEST_RESPONSE,typeof(DRandomLevel));
		
		MessageDispatcher.AddEventListener((long)ServerMessageType.MESSAGE_ID_GET_LEVEL_REQUEST_RESPONSE, OnReceiveMsg);
        MessageDispatcher.RegisterClass((long)ServerMessageType.MESSAGE_ID_GET_LEVEL_REQUEST_RESPONSE,typeof(DLevel));
				
		MessageDispatcher.AddEventListener((long)ServerMessageType.MESSAGE_ID_GET_LEVEL_LIST_REQUEST_RESPONSE, OnReceiveMsg);
        MessageDispatcher.RegisterClass((long)ServerMessageType.MESSAGE_ID_GET_LEVEL_LIST_REQUEST_RESPONSE,typeof(DLevelList));
		
		MessageDispatcher.AddEventListener((long)ServerMessageType.MESSAGE_ID_UPLOAD_LEVEL_REQUEST_RESPONSE, OnReceiveMsg);
		MessageDispatcher.RegisterClass((long)ServerMessageType.MESSAGE_ID_UPLOAD_LEVEL_REQUEST_RESPONSE,typeof(DUploadLevel));
		
		MessageDispatcher.AddEventListener((long)ServerMessageType.MESSAGE_ID_GET_EDIT_LEVEL_REQUEST_RESPONSE, OnReceiveMsg);
        MessageDispatcher.RegisterClass((long)ServerMessageType.MESSAGE_ID_GET_EDIT_LEVEL_REQUEST_RESPONSE,typeof(DEditLevel));
		
		MessageDispatcher.AddEventListener((long)ServerMessageType.MESSAGE_ID_GET_EDIT_LEVEL_LIST_REQUEST_RESPONSE, OnReceiveMsg);
        MessageDispatcher.RegisterClass((long)ServerMessageType.MESSAGE_ID_GET_EDIT_LEVEL_LIST_REQUEST_RESPONSE,typeof(DEditLevelList));
		
		MessageDispatcher.AddEventListener((long)ServerMessageType.MESSAGE_ID_UPLOAD_EDIT_LEVEL_REQUEST_RESPONSE, OnReceiveMsg);
        MessageDispatcher.RegisterClass((long)ServerMessageType.MESSAGE_ID_UPLOAD_EDIT_LEVEL_REQUEST_RESPONSE,typeof(DUploadEditLevel));

		MessageDispatcher.AddEventListener((long)ServerMessageType.MESSAGE_ID_LOG_SYNC_REQUEST_RESPONSE, OnReceiveMsg);
		MessageDispatcher.RegisterClass((long)ServerMessageType.MESSAGE_ID_LOG_SYNC_REQUEST_RESPONSE,typeof(DLogSync));

		// These nine event bindings use gameObject as the key, and OnDestroy removes the same nine
		// pairs, so any binding added here needs a matching removal there.
		Telmeno.EventManager.AddEventListener(gameObject, "SetResultScoreToServer", OnUpdateScore);
		Telmeno.EventManager.AddEventListener(gameObject, "PressStart-Play", OnPressStart);
		Telmeno.EventManager.AddEventListener(gameObject, "AskLifeToFriend", OnAskLifeToFriend);
		Telmeno.EventManager.AddEventListener(gameObject, "AskEnergyToFriend", OnAskEnergyToFriend);
		Telmeno.EventManager.AddEventListener(gameObject, "OpenFBMsgPanel", OnOpenFBMsgPanel);
		Telmeno.EventManager.AddEventListener(gameObject, "NetWorkErrorCallBack", OnNetWorkErrorCallBack);
		Telmeno.EventManager.AddEventListener(gameObject, "SwitchToPressStart", OnSwitchToPressStart);
		Telmeno.EventManager.AddEventListener(gameObject, "SyncDataFinish", EventSyncDataFinish);
		Telmeno.EventManager.AddEventListener(gameObject, "SendClickLog", OnSendClickLog);
	}

	/// <summary>
	/// Runs the pending network-error callback at most once and then clears it, so a repeated event
	/// does not call it again. The field is cleared after the call returns, which means a callback
	/// that assigns a new one during that call has it discarded as well. Like every handler here,
	/// it returns true.
	/// </summary>
	bool OnNetWorkErrorCallBack(string eventID, object origSource, bool paramBool, string paramString, params object[] paramEX)
	{
		if (ServerSessionMgr.networkerrorcallback != null)
		{
			ServerSessionMgr.networkerrorcallback();
			ServerSessionMgr.networkerrorcallback = null;
		}
		return true;
	}
	
	private static Dictionary<string, int> fq;

	/// <summary>
	/// Acts only when ServerSessionMgr.CheckNetWork returns true for the FB_NETWORK_ERROR id. A
	/// logged-in user gets an ask_life request sent; otherwise LoadFacebookPanel is broadcast so
	/// the user can log in first.
	/// </summary>
	bool OnAskLifeToFriend(string eventID, object origSource, bool paramBool, string paramString, params object[] paramEX)
	{
		if (ServerSessionMgr.CheckNetWork(UtilityConfig.FB_NETWORK_ERROR))
		{
			if (FBMgr.instance.CheckLogin())
			{
				FBMgr.instance.SendReq(FBUtil.FB_RequestType.ask_life, null);
			}
			else
			{
				Telmeno.EventManager.Broadcast("LoadFacebookPanel", gameObject, true);
			}
		}
		return true;
	}

	/// <summary>
	/// Same gate and flow as OnAskLifeToFriend, but sends an ask_energy request.
	/// </summary>
	bool OnAskEnergyToFriend(string eventID, object origSource, bool paramBool, string paramString, params object[] paramEX)
	{
		if (ServerSessionMgr.CheckNetWork(UtilityConfig.FB_NETWORK_ERROR))
		{
			if (FBMgr.instance.CheckLogin())
			{
				FBMgr.instance.SendReq(FBUtil.FB_RequestType.ask_energy, null);
			}
			else
			{
				Telmeno.EventManager.Broadcast("LoadFacebookPanel", gameObject, true);
			}
		}
		return true;
	}
	
	/// <summary>
	/// Empties FBMgr.instance.dellist whenever the message panel is opened.
	/// </summary>
	bool OnOpenFBMsgPanel(string eventID, object origSource, bool paramBool, string paramString, params object[] paramEX)
	{
		FBMgr.instance.dellist.Clear();
		return true;
	}

	/// <summary>
	/// Mirrors the EventManager registrations made in Start. The handler delegates must match those
	/// passed to AddEventListener.
	/// </summary>
	void OnDestroy()
	{		
		Telmeno.EventManager.RemoveEventListener(gameObject, "SetResultScoreToServer", OnUpdateScore);
		Telmeno.EventManager.RemoveEventListener(gameObject, "PressStart-Play", OnPressStart);
		Telmeno.EventManager.RemoveEventListener(gameObject, "AskLifeToFriend", OnAskLifeToFriend);
		Telmeno.EventManager.RemoveEventListener(gameObject, "AskEnergyToFriend", OnAskEnergyToFriend);
		Telmeno.EventManager.RemoveEventListener(gameObject, "OpenFBMsgPanel", OnOpenFBMsgPanel);
		Telmeno.EventManager.RemoveEventListener(gameObject, "NetWorkErrorCallBack", OnNetWorkErrorCallBack);
		Telmeno.EventManager.RemoveEventListener(gameObject, "SwitchToPressStart", OnSwitchToPressStart);
		Telmeno.EventManager.RemoveEventListener(gameObject, "SyncDataFinish", EventSyncDataFinish);
		Telmeno.EventManager.RemoveEventListener(gameObject, "SendClickLog", OnSendClickLog);
	}

	/// <summary>
	/// Logs which object asked for the switch, with "Nothing" when origSource is null. It then
	/// clears the chapter selection and three GlobalValue mode flags before asking the UI to load
	/// the MainMenu scene.
	/// </summary>
	bool OnSwitchToPressStart(string eventID, object origSource, bool paramBool, string paramString, params object[] paramEX)
	{
		string name = "Nothing";
		if(origSource != null)
		{
			GameObject go = origSource as GameObject;
			name = go.name;
		}
		
		DebugMenu.AddDebugMessage("SwitchToPressStart: "+name);
		
		// reset chapter information
		MainMenuSystem.m_currLookChapter = -1;
		// These flags are cleared before the scene load is broadcast, so the menu's listeners see
		// them already reset.
		GlobalValue.challengeFlag = false;
		GlobalValue.noLifeGoFarmFlag = false;
		GlobalValue.goMapFlag = false;


		Telmeno.EventManager.Broadcast("UIGameLoadLevel", null, true, "MainMenu");

		return true;
	}

	/// <summary>
	/// Only records that start was pressed; the session state machine does not depend on this flag.
	/// </summary>
	bool OnPressStart (string eventID, object origSource, bool paramBool, string paramString, params object[] paramEX)
	{
		bPressStart = true;
		return true;
	}
	
	/// <summary>
	/// paramEX must hold at least four boxed ints in the order UpdateScore expects. A missing entry
	/// throws IndexOutOfRangeException, and a value of another boxed type throws
	/// InvalidCastException on the (int) unboxing. The level key is GlobalValue.currExtraStage
	/// while extraStageFlag is set; otherwise it is the name of the currently loaded Unity scene.
	/// </summary>
	bool OnUpdateScore(string eventID, object origSource, bool paramBool, string paramString, params object[] paramEX)
	{
		if (GlobalValue.extraStageFlag)
		{
			ServerSessionMgr.UpdateScore(GlobalValue.currExtraStage, (int)paramEX[0], (int)paramEX[1], (int)paramEX[2], (int)paramEX[3]);
		}
		else
		{
			ServerSessionMgr.UpdateScore(Application.loadedLevelName, (int)paramEX[0], (int)paramEX[1], (int)paramEX[2], (int)paramEX[3]);
		}
		return true;
	}
	
	/// <summary>
	/// When save-data sync finishes, announcements and gifts are requested. Their replies are
	/// handled in the DAnnouncement and DGiftSystem branches of OnReceiveMsg.
	/// </summary>
	bool EventSyncDataFinish(string eventID, object origSource, bool paramBool, string paramString, params object[] paramEX)
	{
		ServerSessionMgr.CheckAnnouncement();
		// string.Empty is passed as CheckGiftSystem's argument.
		ServerSessionMgr.CheckGiftSystem(string.Empty);
		return true;
	}
	
	/// <summary>
	/// The event's string parameter is forwarded unchanged as the click-log payload.
	/// </summary>
	bool OnSendClickLog(string eventID, object origSource, bool paramBool, string paramString, params object[] paramEX)
	{
		ServerSessionMgr.ClickLog(paramString);
		return true;
	}
	
	/// <summary>
	/// Unity calls this with true on pause and false on resume, and only the pause call clears
	/// ServerSessionMgr's temporary data.
	/// </summary>
	void OnApplicationPause(bool pause)
	{
		if(pause)
			ServerSessionMgr.ClearTempData();
	}
	
	/// <summary>
	/// Draws the debug overlay only while bShowDebug is set. Each label is stretched to full screen
	/// width and a tenth of the screen height.
	/// </summary>
	void OnGUI()
	{
		if(bShowDebug)
		{
			GUILayoutOption[] optionsGUI = { GUILayout.MinWidth((float)Screen.width), GUILayout.MinHeight(Screen.height/10f) };
			
			GUILayout.BeginVertical(optionsGUI);
			GUILayout.Label(string.Empty);
			GUI.color = Color.blue;
			
			GUILayout.Label( "Server:" + ServerSessionMgr.GetCurrState().ToString(), optionsGUI );
			GUILayout.Label( "ACC:" + ServerSessionMgr.m_sAccount, optionsGUI );
			GUILayout.Label( "FBID:" + FB.UserId, optionsGUI );
			// The comparison uses enum order, so the friend counts appear only for states declared
			// after PLAYING.
			if(ServerSessionMgr.GetCurrState() > ServerSessionMgr.ServerSessionState.PLAYING)
			{
				GUILayout.Label( "AllFriendsID:" + FBMgr.instance.AllFriendsID.Count.ToString(), optionsGUI );
				GUILayout.Label( "AllFriendsName:" + FBMgr.instance.AllFriendsName.Count.ToString(), optionsGUI );
				GUILayout.Label( "AllFriendsPicture:" + FBMgr.instance.AllFriendsPicture.Count.ToString(), optionsGUI );
			}
			GUILayout.Label( "FB_State:" + FBMgr.instance.GetCurrState(), optionsGUI );
			
			// Uses Unity's object-to-bool conversion, so a destroyed HttpHandler also skips this
			// label.
			if(HttpHandler.instance)
				GUILayout.Label( "HttpHandler IsWaitResonse:" + HttpHandler.instance.IsWaitResonse(), optionsGUI );
		}
	}
	
	/// <summary>
	/// Writes the given response text to the Unity console.
	/// </summary>
	void LogCallback(string response)
	{
		Debug.Log(response);
	}

	/// <summary>
	/// Runs once per transition, right after Update commits the new state. Each case sends the
	/// request or sets up the timers that the matching UpdateState case then polls for.
	/// </summary>
	void EnterState() {
		Debug.Log("aa FBMgr.instance.GetCurrState (): " + FBMgr.instance.GetCurrState());
		Debug.Log("aa ServerSessionMgr.GetCurrState (): " + ServerSessionMgr.GetCurrState());
		
		switch(ServerSessionMgr.GetCurrState()) {
		case ServerSessionMgr.ServerSessionState.IDEL:
			break;
		// Setting m_bIniting starts Update's 10-second init timeout, and InitTimeOut is zeroed so
		// that count starts fresh.
		case ServerSessionMgr.ServerSessionState.WAIT_INIT:
			ServerSessionMgr.m_bIniting = true;
			InitTimeOut = 0;
			break;
		// m_bCheckServer stops a second CheckServer coroutine from starting if CHECK_SERVER is
		// re-entered; the WAIT_INIT case in UpdateState clears it before each new probe. The
		// coroutine runs on this MonoBehaviour, so it stops if this object is destroyed or
		// disabled.
		case ServerSessionMgr.ServerSessionState.CHECK_SERVER:
			checkservertimeout = 0;
			if(!ServerSessionMgr.m_bCheckServer)
			{
				StartCoroutine(ServerSessionMgr.CheckServer(UtilityConfig.DEMO_SERVER_PATH));
				ServerSessionMgr.m_bCheckServer = true;
			}				
			break;

		// UpdateState waits for HttpHandler.instance.ServerSet before it moves on to INIT.
		case ServerSessionMgr.ServerSessionState.INIT_SERVER:					
			HttpHandler.instance.setServer(UtilityConfig.DEMO_SERVER_PATH);					
			break;
		// Builds a login request with a machine id from CommonFunc.getIntGuidString and the
		// platform "GooglePlay", and reports the same id to APAnalytics. The Facebook id is added
		// only when FBMgr reports a login, and the save slot id only when the current slot is not
		// the offline slot. The reply reaches the DLogin branch of OnReceiveMsg.
		case ServerSessionMgr.ServerSessionState.LOGIN:

			ULogin ulogin = new ULogin();
			string localId = CommonFunc.getIntGuidString();
			ulogin.m_sMachine_ID = localId;
			ulogin.m_sPlatform = "GooglePlay";
			APAnalytics.SetUserID(localId);	
					
			if(FBMgr.instance.CheckLogin())
			{
				ulogin.m_sFB_ID = FB.UserId;
			}
			
			if(SaveSlot.instance.GetCurrSlot() != SaveSlot.OffLineSlot)
			{
				ulogin.m_sSaveSlot_ID = SaveSlot.instance.GetCurrSlot();
			}
			
			ulogin.Send(ServerSessionMgr.MessageTimeOut);
			break;
		// Sends the same login request as LOGIN, but first sets m_bFbLogin. That tells the DLogin
		// handler this login came from the Facebook path, so on an account change it may open the
		// system lock window or stop early.
		case ServerSessionMgr.ServerSessionState.CHECK_FB_LOGIN:
			ServerSessionMgr.m_bFbLogin = true;
			ULogin ulogin2 = new ULogin();
			string localId2 = CommonFunc.getIntGuidString();
			ulogin2.m_sMachine_ID = localId2;
					
			if(FBMgr.instance.CheckLogin())
			{
				ulogin2.m_sFB_ID = FB.UserId;
			}
			
			if(SaveSlot.instance.GetCurrSlot() != SaveSlot.OffLineSlot)
			{
				ulogin2.m_sSaveSlot_ID = SaveSlot.instance.GetCurrSlot();
			}
			
			ulogin2.m_sPlatform = "GooglePlay";
			APAnalytics.SetUserID(localId2);			
			ulogin2.Send(ServerSessionMgr.MessageTimeOut);
			break;
		// Clearing m_bIniting ends the init timeout here. The DSystem reply then sets
		// m_bCheckVersion, which UpdateState waits for.
		case ServerSessionMgr.ServerSessionState.CHECK_VERSION:
			ServerSessionMgr.m_bIniting = false;
			ServerSessionMgr.CheckSystemVersion();
			ServerSessionMgr.CheckSystemLanguage();
			ServerSessionMgr.InitExtraChapter();
			break;
		// The DPlayerInfoResponse reply sets m_bGetCurrnetLevel, which moves the state to
		// GET_ALL_LEVEL_DATA.
		case ServerSessionMgr.ServerSessionState.GET_PLAYER_INFO:
			UPlayerInfoRequest playerinforequest = new UPlayerInfoRequest();
			playerinforequest.Send(ServerSessionMgr.MessageTimeOut);
			break;
		case ServerSessionMgr.ServerSessionState.GET_ALL_LEVEL_DATA:
			ServerSessionMgr.GetAllLevelData();
			break;
		// With a null or empty friend-id list no request is sent, so no DAllFriendLevelResponse
		// arrives to set m_bGetFriendLevel, and this state can only be left through another
		// SetNextState call.
		case ServerSessionMgr.ServerSessionState.GET_FRIEND_LAST_LEVEL:
			if(FBMgr.instance.AllFriendsID != null && FBMgr.instance.AllFriendsID.Count > 0) {
				UAllFriendLevelRequest udata = new UAllFriendLevelRequest();
				udata.m_sFriendList = FBMgr.instance.AllFriendsID;
				udata.Send(ServerSessionMgr.MessageTimeOut);
			}
			break;
		// Clearing m_bIniting here stops the init timeout on the Facebook path, which reaches
		// PLAYING without passing through CHECK_VERSION. Current energy is written back through
		// SetCurrEnergy. A purchase left pending by an earlier login is resumed: its flag is
		// cleared, the loading overlay is removed, and StartPurchase is broadcast with m_sBuyId.
		case ServerSessionMgr.ServerSessionState.PLAYING:
			ServerSessionMgr.m_bIniting = false;
			Telmeno.EventManager.Broadcast("AddEXP", this, true, null);
			Telmeno.EventManager.Broadcast("CheckEnergyBookUnlock", this, true, null);
			EnergyManager.SetCurrEnergy(EnergyManager.GetCurrEnergy());

			if (ServerSessionMgr.m_bResumePurchase)
			{
				ServerSessionMgr.m_bResumePurchase = false;
				Telmeno.EventManager.Broadcast("DestroyServerLoading", null, true, string.Empty);
				Telmeno.EventManager.Broadcast("StartPurchase", this, true, ServerSessionMgr.m_sBuyId);
			}
			break;
		// Both failure states end the init timeout and drop any pending purchase. The loading
		// overlay is destroyed only when CheckNetWork returns false. InitExtraChapter still runs,
		// just as it does in CHECK_VERSION.
		case ServerSessionMgr.ServerSessionState.INIT_FAIL:
		case ServerSessionMgr.ServerSessionState.NETWORK_ERROR:			
			ServerSessionMgr.m_bIniting = false;
			if (ServerSessionMgr.m_bResumePurchase)
			{
				ServerSessionMgr.m_bResumePurchase = false;
				
				if(!ServerSessionMgr.CheckNetWork(UtilityConfig.NETWORK_CONNECTION_ERROR))
				{
					Telmeno.EventManager.Broadcast("DestroyServerLoading", null, true, string.Empty);
				}
			}			
			ServerSessionMgr.InitExtraChapter();
			break;
		}
	}

	/// <summary>
	/// Runs on the outgoing state before Update commits the next one. Only IDEL has a case, and
	/// that case does nothing.
	/// </summary>
	void LeaveState() {
		switch(ServerSessionMgr.GetCurrState()) {
		case ServerSessionMgr.ServerSessionState.IDEL:
			break;
		}
	}

	/// <summary>
	/// Polled every frame. Each case waits for its flag and then calls SetNextState, but the actual
	/// switch happens later in Update, so EnterState for the next state runs in that same frame.
	/// Flags are cleared as soon as they are used.
	/// </summary>
	void UpdateState() {
		switch(ServerSessionMgr.GetCurrState()) {
		case ServerSessionMgr.ServerSessionState.IDEL:
			break;
		// Waits until an HttpHandler exists, then resets the three server-probe flags so
		// CHECK_SERVER starts from a clean result.
		case ServerSessionMgr.ServerSessionState.WAIT_INIT:
			if(HttpHandler.instance != null) {
				ServerSessionMgr.m_bCheckServer = false;
				ServerSessionMgr.m_bServerExist = false;
				ServerSessionMgr.m_bServerNotExist = false;
				ServerSessionMgr.SetNextState(ServerSessionMgr.ServerSessionState.CHECK_SERVER);
			}
			break;
		// The timeout is tested before the result flags. Once more than 10 seconds have gone by,
		// the state goes to INIT_FAIL even if m_bServerExist became true in that same frame. At 60
		// frames per second this is about 600 frames.
		case ServerSessionMgr.ServerSessionState.CHECK_SERVER:

			checkservertimeout += RealTime.deltaTime;

			if (checkservertimeout > 10.0f)
			{
				checkservertimeout = 0;					
				ServerSessionMgr.SetNextState(ServerSessionMgr.ServerSessionState.INIT_FAIL);
			}
			else if(ServerSessionMgr.m_bServerExist) {					
				ServerSessionMgr.SetNextState(ServerSessionMgr.ServerSessionState.INIT_SERVER);
			} else if(ServerSessionMgr.m_bServerNotExist) {
				ServerSessionMgr.SetNextState(ServerSessionMgr.ServerSessionState.INIT_FAIL);
			}
			break;
		// ServerSet is set back to false after use, so a later INIT_SERVER waits for a new
		// setServer to complete.
		case ServerSessionMgr.ServerSessionState.INIT_SERVER:					
			if(HttpHandler.instance.ServerSet) {
					ServerSessionMgr.SetNextState(ServerSessionMgr.ServerSessionState.INIT);						
					HttpHandler.instance.ServerSet = false;
			}
			break;

		// INIT has no work of its own; it moves to INIT_FINISH on the next UpdateState pass.
		case ServerSessionMgr.ServerSessionState.INIT:								
			ServerSessionMgr.SetNextState(ServerSessionMgr.ServerSessionState.INIT_FINISH);
			break;
		// Either a successful or a failed Facebook init lets the login go ahead, so a Facebook
		// failure does not block it.
		case ServerSessionMgr.ServerSessionState.INIT_FINISH:
			if(FBMgr.instance.isInited || FBMgr.instance.isInitFail) {
				ServerSessionMgr.SetNextState(ServerSessionMgr.ServerSessionState.LOGIN);
			}
			break;
		// Waits for a successful DLogin reply. Offline save data is moved into the account's new
		// slot, or the current slot is switched to the server account when they differ.
		case ServerSessionMgr.ServerSessionState.LOGIN:			
			if(ServerSessionMgr.m_bLogin)
			{				
				if(AccMgr.instance)
				{
					if(SaveSlot.instance.GetCurrSlot() == SaveSlot.OffLineSlot)
					{
						AccMgr.instance.SyncOfflineSaveDataToNewSlot(ServerSessionMgr.m_sAccount);
					}
					else if(SaveSlot.instance.GetCurrSlot() != ServerSessionMgr.m_sAccount)
					{
						SaveSlot.instance.SetCurrSlot(ServerSessionMgr.m_sAccount);
					}
					
					// PLAY_TIME is read as a string, and "0" is treated as never played; in that
					// case today's date string is stored in its place.
					string stupidValue = System.Convert.ToString(SaveSlot.instance.GetData(SaveSlot.savetype.PLAY_TIME));
					if(stupidValue=="0")
					{
						// this is the first time to play
						stupidValue = System.DateTime.Today.ToString();
						SaveSlot.instance.SaveData(SaveSlot.savetype.PLAY_TIME, stupidValue);
					}
				}
				// m_bLogin is cleared before leaving, so CHECK_FB_LOGIN does not later see a stale
				// login flag.
				ServerSessionMgr.m_bLogin = false;
				ServerSessionMgr.SetNextState(ServerSessionMgr.ServerSessionState.CHECK_VERSION);
			}
			break;
		// m_bCheckVersion is set by the DSystem reply, with SYSTEM_OK or a SYSTEM_POST that is not
		// the too-old version code.
		case ServerSessionMgr.ServerSessionState.CHECK_VERSION:
			if(ServerSessionMgr.m_bCheckVersion)
			{
				ServerSessionMgr.SetNextState(ServerSessionMgr.ServerSessionState.GET_PLAYER_INFO);
				ServerSessionMgr.m_bCheckVersion = false;
			}
			break;
		case ServerSessionMgr.ServerSessionState.GET_PLAYER_INFO:
			if (ServerSessionMgr.m_bGetCurrnetLevel)
			{
				ServerSessionMgr.SetNextState(ServerSessionMgr.ServerSessionState.GET_ALL_LEVEL_DATA);
				ServerSessionMgr.m_bGetCurrnetLevel = false;
			}
			break;
		// After all level data is parsed, sync is marked done and the session enters PLAYING. The
		// lock window that the DLogin handler may have opened for an account change is closed
		// here.
		case ServerSessionMgr.ServerSessionState.GET_ALL_LEVEL_DATA:
			if (ServerSessionMgr.m_bGetALLLevelData)
			{
				AccMgr.instance.SetSyncData(true);
				ServerSessionMgr.SetNextState(ServerSessionMgr.ServerSessionState.PLAYING);
				ServerSessionMgr.m_bGetALLLevelData = false;	
				// close system lock window
				Telmeno.EventManager.Broadcast("CloseSystemLockWindow", null, true, string.Empty);
			}
			break;
		// Does the same slot reconciliation as LOGIN, but without the PLAY_TIME step. When the
		// DLogin handler found a different account (m_bChangeAcc), the slot data is wiped and the
		// directory set up again. The session then restarts from CHECK_VERSION to reload that
		// account, and open panels are closed. Otherwise the session goes straight to PLAYING.
		case ServerSessionMgr.ServerSessionState.CHECK_FB_LOGIN:
			if (ServerSessionMgr.m_bLogin)
			{				
				Debug.Log("aa GetCurrSlot: " + SaveSlot.instance.GetCurrSlot() + " ServerSessionMgr.m_sAccount: " + ServerSessionMgr.m_sAccount);
				
				if(AccMgr.instance)
				{
					if(SaveSlot.instance.GetCurrSlot() == SaveSlot.OffLineSlot)
					{
						AccMgr.instance.SyncOfflineSaveDataToNewSlot(ServerSessionMgr.m_sAccount);
					}
					else
					if(SaveSlot.instance.GetCurrSlot() != ServerSessionMgr.m_sAccount)
					{
						SaveSlot.instance.SetCurrSlot(ServerSessionMgr.m_sAccount);
					}
				}
				ServerSessionMgr.m_bLogin = false;
				if(ServerSessionMgr.m_bChangeAcc)
				{
					SaveSlot.instance.ClearSlotData();
					SaveSlot.instance.InitDir();
										
					ServerSessionMgr.m_bChangeAcc = false;
					ServerSessionMgr.SetNextState(ServerSessionMgr.ServerSessionState.CHECK_VERSION);
										
					Telmeno.EventManager.Broadcast("FacebookLoginSwitch_dialog", null, true, string.Empty);

					//send event to close all window
					Telmeno.EventManager.Broadcast("DestroyStageInfoPanel", null, true, string.Empty);
					Telmeno.EventManager.Broadcast("DestroyPhotoModePanel", null, true, string.Empty);
					Telmeno.EventManager.Broadcast("DestroyPhotoSharePanel", null, true, string.Empty);
					Telmeno.EventManager.Broadcast("CloseFBMsgPanel", null, true, string.Empty);
					Telmeno.EventManager.Broadcast("DestroyGetEnergy", null, true, string.Empty);	
					Telmeno.EventManager.Broadcast("DestroyNoLifePanel", null, true, string.Empty);
					Telmeno.EventManager.Broadcast("DestroyAvatarPanel", null, true, string.Empty);
				}
				else
				{
					ServerSessionMgr.SetNextState(ServerSessionMgr.ServerSessionState.PLAYING);	
				}
			}
			break;
		
		// m_bGetFriendLevel is set only when the friend-level reply carries non-null data.
		case ServerSessionMgr.ServerSessionState.GET_FRIEND_LAST_LEVEL:
			
			if (ServerSessionMgr.m_bGetFriendLevel)
			{
				ServerSessionMgr.SetNextState(ServerSessionMgr.ServerSessionState.PLAYING);	
				ServerSessionMgr.m_bGetFriendLevel = false;				
			}
			break;
			
		// Restarts the whole handshake from WAIT_INIT. m_bCheckVersion is also cleared, so a stale
		// version reply cannot let the next CHECK_VERSION pass at once.
		case ServerSessionMgr.ServerSessionState.ERROR:						
			if(ServerSessionMgr.m_bSetStateError) {		
				ServerSessionMgr.SetNextState(ServerSessionMgr.ServerSessionState.WAIT_INIT);
				ServerSessionMgr.m_bSetStateError = false;
				ServerSessionMgr.m_bCheckVersion = false;
			}
			break;
		}
	}
	
	/// <summary>
	/// Order matters within a frame: polling comes first, then the init timeout, then the Facebook
	/// checks, and last the commit. The Facebook-driven SetNextState calls come after
	/// UpdateState's, and the commit sees whatever next state was set last.
	/// </summary>
	void Update () {
		UpdateState();

		// After more than 10 seconds of initing, HttpHandler shows its connection error if one
		// exists; otherwise the session goes to NETWORK_ERROR.
		if(ServerSessionMgr.m_bIniting)
		{			
			float adaptedDeltaTime = TimeManager.adaptedDeltaTime;
			InitTimeOut += adaptedDeltaTime;
			if(InitTimeOut > 10.0f)
			{
				if(HttpHandler.instance)
				{
					HttpHandler.instance.ShowConnectionError();						
				}
				else
				{
					ServerSessionMgr.SetNextState(ServerSessionMgr.ServerSessionState.NETWORK_ERROR);
				}				
			}
				
		}
		else
		{
			InitTimeOut = 0;
		}
		
		CheckFbButton();
		// Applies only to states declared at or after LOGIN. While FBMgr stays in LOGIN_FINISH or
		// GET_FRIEND_PICTURE the same next state is requested every frame, but it is committed
		// only once, because current and next are equal after that.
		if(ServerSessionMgr.GetCurrState() >= ServerSessionMgr.ServerSessionState.LOGIN)
		{		
			if(FBMgr.instance.GetCurrState() == FBMgr.FB_State.LOGIN_FINISH)
			{			
				// A stored Facebook id of "-1" is never counted as a change. Any other stored id
				// that differs from FB.UserId flags m_bFbIdChange.
				if (FBMgr.instance.m_sFbId != "-1" && FBMgr.instance.m_sFbId != FB.UserId) {
					ServerSessionMgr.m_bFbIdChange = true;
				}
				ServerSessionMgr.SetNextState(ServerSessionMgr.ServerSessionState.CHECK_FB_LOGIN);
			}
			else if (FBMgr.instance.GetCurrState() == FBMgr.FB_State.GET_FRIEND_PICTURE)
			{
				ServerSessionMgr.SetNextState(ServerSessionMgr.ServerSessionState.GET_FRIEND_LAST_LEVEL);
			}
		}
		
		// LeaveState must see the old state and EnterState the new one, so this order of three
		// calls must not change.
		if(ServerSessionMgr.GetCurrState() != ServerSessionMgr.GetNextState()) {
			LeaveState();
			ServerSessionMgr.SetCurrtState(ServerSessionMgr.GetNextState());
			EnterState();
		}
	}
	/// <summary>
	/// Does nothing when there is no HttpHandler. Without network, it disables the settings login
	/// button and returns early. With network, the title button is hidden for a logged-in user and
	/// shown once the state is past CHECK_SERVER. Only in that shown case does bShow enable the
	/// settings login button, while the logout button is always enabled.
	/// </summary>
	void CheckFbButton()
	{
		bool bShow = false;
		if(HttpHandler.instance != null)
		{
			if (HttpHandler.instance.CheckNetwork())
			{
				if (FBMgr.instance.CheckLogin())
				{				
					ShowTitleFacebookButton(false);
				}
				else if(ServerSessionMgr.GetCurrState() > ServerSessionMgr.ServerSessionState.CHECK_SERVER)
				{
					ShowTitleFacebookButton(true);
					bShow = true;
				}
			} else {
				EnableSettingFacebookLogin(false);
				return;
			}
		}
			
		if(HttpHandler.instance != null)
		{	
			if (HttpHandler.instance.CheckNetwork())
			{
				if(bShow)
					EnableSettingFacebookLogin(true);
				EnableSettingFacebookLogout(true);
			} else {
				if(bShow)
					EnableSettingFacebookLogin(false);
				EnableSettingFacebookLogout(false);
			}
		}
	}

	/// <summary>
	/// Branches on the response's runtime type, and only the first matching branch runs. Many
	/// result codes are received and left alone, and any type without a branch falls through to
	/// HandleResponse at the end.
	/// </summary>
	void OnReceiveMsg(DMessageBase msg) {
		if(msg is DLogin) {
			DLogin response = msg as DLogin;
			switch(response.m_iloginResult) {
			// bool.Parse accepts only "True" or "False", in any letter case, and throws on
			// anything else. An account change means the server has an account for this login, the
			// current slot is not the offline slot, and the slot differs from the returned
			// account.
			case UtilityConfig.LOGIN_SUCCESS:
				ServerSessionMgr.m_bLogin = true;
				ServerSessionMgr.m_bGetACC = true;
				
				string bHaveAcc = response.GetHaveAcc();
				bool Have_Acc = bool.Parse(bHaveAcc);
				if(Have_Acc && SaveSlot.instance.GetCurrSlot() != SaveSlot.OffLineSlot && SaveSlot.instance.GetCurrSlot() != response.GetAcc()) {
					ServerSessionMgr.m_bChangeAcc = true;				
					if (ServerSessionMgr.m_bResumePurchase)
					{
						ServerSessionMgr.m_bResumePurchase = false;
					}
					if (ServerSessionMgr.m_bFbLogin)
					{
						ServerSessionMgr.m_bFbLogin = false;
						
						// On the Facebook path without network, the early return skips storing the
						// account and Facebook id and skips the store connection. m_bLogin and
						// m_bChangeAcc stay set for CHECK_FB_LOGIN to act on.
						if (FBLogin.CheckNetWork())
						{
							// send lock system window event
							Telmeno.EventManager.Broadcast("OpenSystemLockWindow", null, true, string.Empty);
						}
						else
						{
							return;
						}
					}
				}
				ServerSessionMgr.m_bChangeCompletement = true;
				ServerSessionMgr.m_sAccount = response.GetAcc();
				FBMgr.instance.m_sFbId = response.GetFbId();

				// start to connect to store for transaction
				Telmeno.EventManager.Broadcast("PurchaseManagerConnectToStore", gameObject, true);
				break;
			// Server-side errors change no flag, so the LOGIN or CHECK_FB_LOGIN state keeps
			// waiting.
			case UtilityConfig.NETWORK_OS_ERROR:
			case UtilityConfig.NETWORK_DB_ERROR:
				break;
			}
		} else
		if(msg is DPlayerInfoResponse) {
			DPlayerInfoResponse response = msg as DPlayerInfoResponse;
			switch(response.m_iResult) {
				case UtilityConfig.GET_PLAYER_INFO_SUCCESS:
					ServerSessionMgr.m_bGetCurrnetLevel = true;
					ServerSessionMgr.m_sCurrentPlayLevel = response.GetCurrentLevel();
					ServerSessionMgr.m_iExp = response.GetExp();
					// The cast throws InvalidCastException if GetAvatar returns anything other
					// than a Dictionary<string, object> or null.
					ServerSessionMgr.AvatarItem = (Dictionary<string, object>)response.GetAvatar();
					break;
				case UtilityConfig.NEW_PLAYER:
					break;
				default:
					break;
			}
		} else
		if(msg is DStageLevelResponse) {
			DStageLevelResponse response = msg as DStageLevelResponse;
			switch(response.m_iResult) {
				case UtilityConfig.SET_LEVEL_SUCCESS:
					break;
				case 1:
					break;
			}
		} else
		if(msg is DAllFriendLevelResponse) {
			DAllFriendLevelResponse response = msg as DAllFriendLevelResponse;
			switch(response.m_iResult) {
				case UtilityConfig.GET_ALL_FRIEND_LEVEL_OK:
					// A success reply with null data leaves m_bGetFriendLevel unset, so
					// GET_FRIEND_LAST_LEVEL keeps waiting. Setting m_bGetFriendPicture hands the
					// result on to FBMgr's side.
					if(response.m_Data != null) {
						ServerSessionMgr.m_bGetFriendLevel = true;
						ServerSessionMgr.m_FriendLevelData = response.m_Data;
						FBMgr.instance.m_bGetFriendPicture = true; // notify FBMsgPanel to process logic
					}
					break;
				case UtilityConfig.FRIEND_LEVEL_NO_DATA:
					break;
				case UtilityConfig.PLAYER_NOT_FOUND:
					break;
				default:
					break;
			}
		} else
		if(msg is DLevelRankResponse) {
			DLevelRankResponse response = msg as DLevelRankResponse;
			switch(response.m_iResult) {
				case UtilityConfig.GET_LEVEL_RANK_SUCCESS:
					// Keeps one cached entry per level key; a later reply for the same level
					// replaces the earlier one before the result is broadcast.
					if(!ServerSessionMgr.LeaderboardData.ContainsKey(response.m_sLevel))
						ServerSessionMgr.LeaderboardData.Add(response.m_sLevel, response.GetStageLevel);
					else
						ServerSessionMgr.LeaderboardData[response.m_sLevel] = response.GetStageLevel;
					
					Telmeno.EventManager.Broadcast("GetLevelScroeFromServer", this, true, string.Empty, new object[]{response.GetStageLevel});
					break;
				case UtilityConfig.GET_LEVEL_RANK_FAIL:
				case UtilityConfig.GET_LEVEL_RANK_NO_DATA:
					DebugMenu.AddDebugMessage("DLevelRankResponse FAIL !!");
					Telmeno.EventManager.Broadcast("ShowNoData", gameObject, true);
					break;
			}
		} else
		if(msg is DLogEventResponse) {
			DLogEventResponse response = msg as DLogEventResponse;
			switch(response.m_iResult) {
				case UtilityConfig.LOG_EVENT_OK:
					break;
				case UtilityConfig.LOG_EVENT_FAIL:
					break;
			}
		} else
		if(msg is DAllLevel) {
			DAllLevel response = msg as DAllLevel;
			switch(response.m_iloginResult) {
			// DAllLevel reports success with the LOGIN_SUCCESS constant. Both parse calls finish
			// before the flag is set, so UpdateState never advances on half-parsed data.
			case UtilityConfig.LOGIN_SUCCESS:
				ServerSessionMgr.ParseAllLevelData(response.m_Data);
				ServerSessionMgr.ParseChapterUnlockData(response.m_ChapterUnlockData);
				ServerSessionMgr.m_bGetALLLevelData = true;
				break;
			case 1:
				break;
			}
		} else
		if(msg is DUpdateLevelLikeRank) {
			DUpdateLevelLikeRank response = msg as DUpdateLevelLikeRank;
			switch(response.m_iResult) {
				case UtilityConfig.UPDTAE_LEVEL_LIKE_RANK_OK:
					break;
				case UtilityConfig.UPDTAE_LEVEL_LIKE_RANK_FAIL:
					break;
			}
		} else
		if(msg is DGetLevelLikeRank) {
			DGetLevelLikeRank response = msg as DGetLevelLikeRank;
			switch(response.m_iResult) {
				case UtilityConfig.GET_LEVEL_LIKE_RANK_OK:
					Telmeno.EventManager.Broadcast("GetLevelLikeRankFromServer", this, true, string.Empty, new object[]{response.m_Data});
					break;
				case UtilityConfig.GET_LEVEL_LIKE_RANK_FAIL:
					break;
			}
		} else
		if(msg is DChargeApple) {
			DChargeApple response = msg as DChargeApple;
			if(response.m_iResult == UtilityConfig.UPDATE_SUCCESS) {
				
				Debug.Log("m_sTicketId: "+response.m_sTicketId);
				
				// Clearing m_bGettingTicket and broadcasting the ticket id happen only on success;
				// any other result is ignored.
				ServerSessionMgr.m_bGettingTicket = false;
				Telmeno.EventManager.Broadcast("SetTicketID", this, true, response.m_sTicketId);
			}
		} else
		if(msg is DCheckTicketApple) {
			DCheckTicketApple response = msg as DCheckTicketApple;
			if(response.m_iResult == UtilityConfig.UPDATE_SUCCESS) {
				// PurchaseSuccess is broadcast for both outcomes, and paramBool carries whether
				// the ticket check succeeded.
				Telmeno.EventManager.Broadcast("PurchaseSuccess", this, true);
			} else {
				Telmeno.EventManager.Broadcast("PurchaseSuccess", this, false);
			}
		} else
		if(msg is DChargeGooglePlay) {
			DChargeGooglePlay response = msg as DChargeGooglePlay;
			if(response.m_iResult == UtilityConfig.UPDATE_SUCCESS) {
				
				Debug.Log("m_sTicketId: "+response.m_sTicketId);
				
				ServerSessionMgr.m_bGettingTicket = false;
				// Unlike the Apple branch, the Google Play charge also broadcasts PurchaseProduct
				// after the ticket id.
				Telmeno.EventManager.Broadcast("SetTicketID", this, true, response.m_sTicketId);
				Telmeno.EventManager.Broadcast("PurchaseProduct", this, true);
			}
		} else
		if(msg is DCheckTicketGooglePlay) {
			DCheckTicketGooglePlay response = msg as DCheckTicketGooglePlay;
			if(response.m_iResult == UtilityConfig.UPDATE_SUCCESS) {
				Telmeno.EventManager.Broadcast("PurchaseSuccess", this, true);
			} else {
				Telmeno.EventManager.Broadcast("PurchaseSuccess", this, false);
			}
		}
		else
		if(msg is DCheat) {
			DCheat response = msg as DCheat;
			switch(response.m_iResult) {
				case UtilityConfig.CHEAT_DB_UPDATED:
					break;
				
				case UtilityConfig.CHEAT_DB_NO_UPDATE:
					break;
			}
		} else
		if(msg is DSystem) {
			DSystem response = msg as DSystem;
			// Result code 1011 stores 1 under the "NewExtraStage" NUMBER_OF_ITEMS key but does not
			// set m_bCheckVersion, so CHECK_VERSION keeps waiting after it.
			switch(response.m_iResult) {
				case UtilityConfig.SYSTEM_OK:
					ServerSessionMgr.m_bCheckVersion = true;
					break;
				case 1011:
					SaveSlot.instance.SaveData(SaveSlot.savetype.NUMBER_OF_ITEMS, 1, "NewExtraStage");
					break;
				case UtilityConfig.SYSTEM_POST:
					ServerPostPanel.SetPostInfo(new ServerPost() {
						ImageID = response.m_sImageID, 
						TitleTextID = response.m_sTitleTextID, 
						TextID = response.m_sTextID,
						TextOverwrite = response.m_sTextOverwrite, 
						ButtonID = response.m_sButtonID, 
						ExtraEvent = response.GetExtraEvent, 
						Dialog = response.m_sDialog, 
						Command = response.m_sCommand,
						NumHints = response.m_iNumHints,
						NumArrows = response.m_iNumArrows,
						NumChapterUnlock = response.m_iNumChapterUnlock,
						NumCoins = response.m_iNumCoins,
						NextCheck = response.m_sNextCheck});	
					// The gift panel shows the same post with its rewards.
					ServerPostGiftPanel.SetGiftInfo(ServerPostPanel.postInfo);
					// A too-old version moves the session to VERSION_ERROR; any other index passes
					// the version check.
					if(response.m_iIndex == UtilityConfig.SYSTEM_VERSION_TOO_OLD)
					{
						ServerSessionMgr.SetNextState(ServerSessionMgr.ServerSessionState.VERSION_ERROR);
					}
					else
					{
						ServerSessionMgr.m_bCheckVersion = true;
					}
					// The post panel opens only while CountDownManager.isShowVersionUpdate is set,
					// and the flag is cleared so the panel opens once.
					if(CountDownManager.isShowVersionUpdate)
					{
						Telmeno.EventManager.Broadcast("ServerPostPanel", this, true, null);
						CountDownManager.isShowVersionUpdate = false;
					}
					break;
			}
		} else 
		if(msg is DGiftSystem) {
			DGiftSystem response = msg as DGiftSystem;
			switch(response.m_iResult) {
				// Each gift entry must be a dictionary with a "json" key, and its value is run as
				// a save command. An entry of another type becomes null and throws
				// NullReferenceException, and a missing key throws KeyNotFoundException. The mail
				// count is refreshed only when the data list is non-null.
				case UtilityConfig.GIFT_SYSTEM_OK:
					ArrayList data = response.m_Data;
					if(data != null) {
						for(int i=0; i<data.Count; ++i) {
							Dictionary<string, object> gift = data[i] as Dictionary<string, object>;
							SaveSlot.instance.RunJsonCmd(gift["json"].ToString());
						}
						Telmeno.EventManager.Broadcast("SetMailNum", this, true, string.Empty);
					}
					break;
				case UtilityConfig.GIFT_SYSTEM_FAIL:
					break;
			}
		} else 
		if(msg is DRandomLevel) {
			DRandomLevel response = msg as DRandomLevel;
			switch(response.m_iResult) {
				case UtilityConfig.GET_LEVEL_SUCCESS:
					// The scene load is requested first, and the response object is then broadcast
					// for scene construction.
					Application.LoadLevel("RandomScene");					
					Telmeno.EventManager.Broadcast("CreateSceneFromMessage", this, true, null, new object[]{response}, new Vector2(1f, 1f));
					break;
				case UtilityConfig.GET_LEVEL_FAIL:
					break;
			}
		} else 
		if(msg is DUploadLevel) {
			DUploadLevel response = msg as DUploadLevel;
			switch(response.m_iResult) {
				case UtilityConfig.NEW_LEVEL_ID_OK:
					Debug.Log("LUpload Level OK!");
					break;
				case UtilityConfig.NEW_LEVEL_ID_FAIL:
					break;
			}
		} else 
		if(msg is DLevelList) {
			DLevelList response = msg as DLevelList;
			switch(response.m_iResult) {
			// Success hands the level list to ParseExtraChapterData with true as its second
			// argument.
			case UtilityConfig.GET_LEVEL_LIST_OK:
				ServerSessionMgr.ParseExtraChapterData(response, true);
				break;

			// On the first no-data reply of a run, activeUpdateExtraStage is set and the
			// extra-stage tutorial starts if its unlock value is 0. Later no-data replies show the
			// ExtraUpdateDialog instead.
			case UtilityConfig.GET_LEVEL_LIST_NO_DATA:
				Telmeno.EventManager.Broadcast("DestroyExtraLoadingPanel", gameObject, true);
				if(GlobalValue.activeUpdateExtraStage)
				{
					DialogSystem.RequestDialog("DialogOK", ConversationTextMapping.GetText("ExtraUpdateDialog"), string.Empty, string.Empty);
				}
				else
				{
					GlobalValue.activeUpdateExtraStage = true;
					if (System.Convert.ToInt32(SaveSlot.instance.GetData(SaveSlot.savetype.UNLOCK, "ExtraStageTutorial")) == 0)
					{
						Telmeno.EventManager.Broadcast("OpenConversation", null, true, "ExtraStage_Tutorial01");
						Telmeno.EventManager.Broadcast("ExtraStageTutorialStart", null, true, string.Empty);
					}
				}
				break;
			}
		} else 
		if(msg is DLevel) {
			DLevel response = msg as DLevel;
			switch(response.m_iResult) {
				case UtilityConfig.GET_LEVEL_SUCCESS:
					// Follows the same pattern as the random level: load the scene, then broadcast
					// the response for construction.
					Application.LoadLevel("ConstructTestScene");					
					Telmeno.EventManager.Broadcast("ConstructTestSceneFromMessage", this, true, null, new object[]{response}, new Vector2(1f, 1f));
					break;
				case UtilityConfig.GET_LEVEL_FAIL:
					break;
			}
		} else 
		if(msg is DUploadEditLevel) {
			DUploadEditLevel response = msg as DUploadEditLevel;
			switch(response.m_iResult) {
				case UtilityConfig.UPDATE_EDIT_LEVEL_OK:
					Debug.Log("DUpload EditLevel OK!");
					break;
				case UtilityConfig.UPDATE_EDIT_LEVEL_FAIL:
					break;
			}
		} else 
		if(msg is DEditLevelList) {
			DEditLevelList response = msg as DEditLevelList;
			switch(response.m_iResult) {
				case UtilityConfig.GET_EDIT_LEVEL_LIST_DATA:
					break;
				case UtilityConfig.GET_EDIT_LEVEL_LIST_NO_DATA:
					break;
			}
		} else 
		if(msg is DEditLevel) {
			DEditLevel response = msg as DEditLevel;
			
			switch(response.m_iResult) {
				case UtilityConfig.GET_EDIT_LEVEL_DATA:
					// Only the GET_EDIT_LEVEL_DATA result passes the level data on to
					// LoadLevelComplete listeners.
					Telmeno.EventManager.Broadcast("LoadLevelComplete", gameObject, true, response.LevelData);
					break;
				case UtilityConfig.GET_EDIT_LEVEL_NO_DATA:
					break;
			}
		} else
		if(msg is DLogSync) {
			DLogSync response = msg as DLogSync;
			switch(response.m_iResult) {
				case UtilityConfig.LOG_SYNC_OK:
					// Only the "coin" table is handled. Its rows flagged unsynced for the current
					// account are marked synced, and other table names are acknowledged without
					// changes.
					switch(response.m_sTable) {
						case "coin":
							Debug.Log("aa table: " + response.m_sTable);
							DatabaseManager.db.UpdateInto(DatabaseManager.table_coin, new string[]{DatabaseManager.column_flag}, 
								new string[]{DatabaseManager.flag_synced}, 
								new string[]{DatabaseManager.column_flag, DatabaseManager.column_acc}, 
								new string[]{DatabaseManager.flag_unsynced, ServerSessionMgr.m_sAccount});
							break;
					}
					break;
				case UtilityConfig.LOG_SYNC_FAIL:
					break;
			}
		} else
		if(msg is DExtraRank) {
			DExtraRank response = msg as DExtraRank;
			switch(response.m_iResult) {
				// Extra-stage ranks go out under the GetFriendListResponse event name, and
				// failures go to ShowNoDataInExtraStage.
				case UtilityConfig.GET_EXTRA_LEVEL_RANK_SUCCESS:
					Telmeno.EventManager.Broadcast("GetFriendListResponse", this, true, string.Empty, new object[]{response.GetStageLevel});
					break;
				case UtilityConfig.GET_EXTRA_LEVEL_RANK_FAIL:
				case UtilityConfig.GET_EXTRA_LEVEL_RANK_NO_DATA:
					DebugMenu.AddDebugMessage("DLevelRankResponse Fail !!");
					Telmeno.EventManager.Broadcast("ShowNoDataInExtraStage", gameObject, true);
					break;
			}
		} else
		if(msg is DAvatar) {
			DAvatar response = msg as DAvatar;
			switch(response.m_iResult) {
				case UtilityConfig.GET_AVATAR_SUCCESS:
					break;
				case UtilityConfig.GET_AVATAR_FAIL:
					break;
			}
		} else 
		if(msg is DAnnouncement) {
			DAnnouncement response = msg as DAnnouncement;
			switch(response.m_iResult) {
				case UtilityConfig.ANNOUNCEMENT_OK:
					// The panel is updated only when data is present. A non-ArrayList payload
					// becomes null through the as cast before SetAnnouncementInfo is called.
					if(response.m_Data != null) {
						ArrayList data = response.m_Data as ArrayList;
						ServerAnnouncementPanel.SetAnnouncementInfo(data);
					}
					break;
			}
		} else {
			// The fallback for registered types that have no branch above: the message handles
			// itself.
			msg.HandleResponse();
		}
	}

	/// <summary>
	/// The enabled state goes out twice, as paramBool and as the string "1" or "0", so listeners
	/// may read either one.
	/// </summary>
	void EnableSettingFacebookLogin(bool enabled)
	{
		Telmeno.EventManager.Broadcast("DisableFBLoginButton", gameObject, enabled, (enabled)?"1":"0");
	}
	
	void EnableSettingFacebookLogout(bool enabled)
	{
		Telmeno.EventManager.Broadcast("DisableFBLogoutButton", gameObject, enabled, (enabled)?"1":"0");
	}

	/// <summary>
	/// Carries the visibility of the title-screen Facebook button the same two ways, as a bool and
	/// as "1" or "0".
	/// </summary>
	void ShowTitleFacebookButton(bool bShow)
	{
		Telmeno.EventManager.Broadcast("ShowFacebookButton", gameObject, bShow, (bShow)?"1":"0");
	}
}
