/*
 * Drives a per-level friends leaderboard panel as a small state machine whose pages are shown and
 * hidden only by broadcasting EventManager events. While bReLoad is set, Update polls network,
 * Facebook login and server-session state to move between LOGIN, LOADING and FAIL, and on a timer
 * broadcasts a request for friend scores. The scores come back as the "GetLevelScroeFromServer"
 * event, which switches to SHOW, fills up to six rank slots and stops polling. Pictures that are
 * not yet available are queued by slot and retried each frame in SHOW. Send buttons start a
 * Facebook energy request, and a successful reply stores the friend's id so the button stays
 * hidden.
 */
using UnityEngine;
using System.Collections;
using Telmeno;
using System;
using Facebook;
using Facebook.MiniJSON;
using System.Collections.Generic;

public class Leaderboard : MonoBehaviour
{
	/// <summary>
	/// Each state other than NONE has one page, which EnterState shows and LeaveState hides.
	/// </summary>
	public enum LeaderboardState
	{
		NONE,
		LOGIN,
		LOADING,
		FAIL,

		SHOW,
		DATA_ERROR,
	}

	/// <summary>
	/// Classifies a send-request reply by which key appears in its JSON.
	/// </summary>
	public enum FBResultType
	{
		request,
		error,
		canelled,
	}

	/// <summary>
	/// Only read by the context-menu Test method, which forces the panel into this state.
	/// </summary>
	public LeaderboardState debugState;
	/// <summary>
	/// Starts as NONE, the enum default, so the first SetState always passes CheckCanEnter.
	/// </summary>
	LeaderboardState currState;

	/// <summary>
	/// Button object and rank string saved by OnGetSendFriend for SendCallBack, which clears them
	/// after handling a reply that has no error.
	/// </summary>
	GameObject obj;
	string objRank;
	bool bInit;
	/// <summary>
	/// While true, Update keeps polling; it becomes false once scores are shown, no data is
	/// reported or the retries run out.
	/// </summary>
	bool bReLoad = true;
	/// <summary>
	/// Set while the object sits in the recycle pool; CheckCanEnter then refuses every state
	/// change.
	/// </summary>
	bool bRecycled;
	CountDownTime workerCheckLeaderboard;
	/// <summary>
	/// Counts score requests sent from Update, compared against 1 to decide when to give up.
	/// </summary>
	int checkTimes;
	/// <summary>
	/// Maps a slot rank (1 to 6) to the friend id whose picture was still missing when the slot was
	/// filled.
	/// </summary>
	Dictionary<int ,string> waitPictureLoading = new Dictionary<int, string>();
	/// <summary>
	/// Recycle events are only listened for when the object is a pool item, while OnDestroy removes
	/// every listener either way.
	/// </summary>
	void Awake()
	{
		if(gameObject && RecyclePool.IsRecycleItem(gameObject.name))
		{
			EventManager.AddEventListener(gameObject, "RiseComplete", OnRecycleEnd);
			EventManager.AddEventListener(gameObject, "SinkIntoRecyclePool", OnRecycleStart);
		}
		EventManager.AddEventListener(gameObject, "GetFriendScoreInLevel", OnGetFriendScoreInLevel);
		EventManager.AddEventListener(gameObject, "GetLevelScroeFromServer", OnGetLevelScore);
		EventManager.AddEventListener(gameObject, "GetSendFriend", OnGetSendFriend);
		EventManager.AddEventListener(gameObject, "ShowNoData", ShowNoData);
		EventManager.AddEventListener(gameObject, "FBDialogYesNo-Yes", OnFBDialogYes);
		EventManager.AddEventListener(gameObject, "SetLeaderboardStateFail", SetLeaderboardStateFail);	
	}

	[ContextMenu("TestDebugState")]
	void Test()
	{
		SetState(debugState);
	}

	/// <summary>
	/// Runs once; it is called from both Start and OnGetFriendScoreInLevel so the loading page
	/// appears whichever comes first.
	/// </summary>
	void Init()
	{
		if(bInit)
			return;
		SetState(LeaderboardState.LOADING);
		bInit = true;
	}

	void Start()
	{
		Init();
		workerCheckLeaderboard = new CountDownTime(3f, 4f);
		checkTimes = 0;
	}

	void OnDestroy()
	{
		EventManager.RemoveEventListener(gameObject, "RiseComplete", OnRecycleEnd);
		EventManager.RemoveEventListener(gameObject, "SinkIntoRecyclePool", OnRecycleStart);
		EventManager.RemoveEventListener(gameObject, "GetFriendScoreInLevel", OnGetFriendScoreInLevel);
		EventManager.RemoveEventListener(gameObject, "GetLevelScroeFromServer", OnGetLevelScore);
		EventManager.RemoveEventListener(gameObject, "GetSendFriend", OnGetSendFriend);
		EventManager.RemoveEventListener(gameObject, "ShowNoData", ShowNoData);
		EventManager.RemoveEventListener(gameObject, "FBDialogYesNo-Yes", OnFBDialogYes);
		EventManager.RemoveEventListener(gameObject, "SetLeaderboardStateFail", SetLeaderboardStateFail);	
	}

	bool OnRecycleStart(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, params object[] paramEX)
	{
		bRecycled = true;
		return true;
	}

	bool OnRecycleEnd(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, params object[] paramEX)
	{
		bRecycled = false;
		return true;
	}

	bool SetLeaderboardStateFail(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, params object[] paramEX)
	{
		SetState(LeaderboardState.FAIL);
		return true;
	}

	/// <summary>
	/// LeaveState must run before currState changes, because it switches on currState to hide the
	/// page being left.
	/// </summary>
	void SetState(LeaderboardState nextState)
	{		
		if(CheckCanEnter(nextState) == false)
			return;
		LeaveState(nextState);
		currState = nextState;
		EnterState(nextState);
	}

	bool CheckCanEnter(LeaderboardState nextState)
	{
		if(bRecycled)
			return false;
		// Re-entering the current state is a no-op, so Update can call SetState(LOADING) every
		// frame without re-broadcasting the loading page.
		if(currState != LeaderboardState.NONE &&
				currState == nextState)
			return false;

		return true;
	}

	void EnterState(LeaderboardState nextState)
	{
		switch(nextState)
		{
		case LeaderboardState.NONE:
			break;
		case LeaderboardState.LOGIN:
			EventManager.Broadcast("ShowLoginPage", gameObject, true);
			break;
		case LeaderboardState.LOADING:
			EventManager.Broadcast("ShowLeaderboardLoadingPage", this, true);
			break;
		case LeaderboardState.SHOW:
			EventManager.Broadcast("ShowFriendDataPage", gameObject, true);
			break;
		// With cached scores for the current stage, FAIL re-broadcasts them as the score event;
		// OnGetLevelScore then moves to SHOW, so the failed page appears only when no cache
		// exists.
		case LeaderboardState.FAIL:
			object data;
			if(ServerSessionMgr.LeaderboardData.TryGetValue(APUIGame.s_UIGame.currStageName, out data))
			{
				ArrayList allData = data as ArrayList;
				EventManager.Broadcast("GetLevelScroeFromServer", this, true, string.Empty, allData);
			}
			else
				EventManager.Broadcast("ShowFailedPage", gameObject, true);
			break;
		case LeaderboardState.DATA_ERROR:
			EventManager.Broadcast("ShowLeaderboardNoData", gameObject, true);
			break;
		default:
			break;
		}
	}

	void LeaveState(LeaderboardState nextState)
	{
		switch(currState)
		{
		case LeaderboardState.NONE:
			break;
		case LeaderboardState.LOGIN:
			EventManager.Broadcast("ShowLoginPage", gameObject, false);
			break;
		case LeaderboardState.LOADING:
			EventManager.Broadcast("ShowLeaderboardLoadingPage", this, false);
			break;
		case LeaderboardState.SHOW:
			EventManager.Broadcast("ShowFriendDataPage", gameObject, false);
			break;
		case LeaderboardState.FAIL:
			EventManager.Broadcast("ShowFailedPage", gameObject, false);
			break;
		case LeaderboardState.DATA_ERROR:
			EventManager.Broadcast("ShowLeaderboardNoData", gameObject, false);
			break;
		default:
			break;
		}
	}

	void UpdateState()
	{
		switch(currState)
		{
		case LeaderboardState.NONE:
			break;
		case LeaderboardState.LOGIN:

			break;
		case LeaderboardState.LOADING:	


			break;
		case LeaderboardState.SHOW:
			if(waitPictureLoading.Count > 0)
			{
				// A copy is iterated because entries are removed from waitPictureLoading inside
				// the loop.
				Dictionary<int ,string> cloneWaitPictureLoading = new Dictionary<int, string>(waitPictureLoading);
				if(cloneWaitPictureLoading != null && cloneWaitPictureLoading.Count > 0)
				{
					foreach(KeyValuePair<int ,string> node in cloneWaitPictureLoading)
					{
						object[] objData = new object[1];
						Texture tex = FBMgr.instance.GetFriendPicture(node.Value);
						if(tex != null)
						{
							objData[0] = tex;
							EventManager.Broadcast("SetFriendPicture" + node.Key, gameObject, true, string.Empty, objData);
							EventManager.Broadcast("ShowHeadLoading" + node.Key, gameObject, false);
							
							waitPictureLoading.Remove(node.Key);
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
		if(bReLoad)
		{		
			if(HttpHandler.instance && HttpHandler.instance.CheckNetwork())
			{	if(FB.IsLoggedIn && FB.UserId!=string.Empty && FBMgr.instance.GetCurrState() == FBMgr.FB_State.PLAYING 
									&& ServerSessionMgr.GetCurrState() >= ServerSessionMgr.ServerSessionState.CREATE_PLAYER)
				{
					// Once logged in with a player session, the panel stays LOADING and a score
					// request goes out each time the timer's DoWork returns true.
					SetState(LeaderboardState.LOADING);
					if(workerCheckLeaderboard.DoWork())
					{
						Debug.Log("aa checkTimes: "+checkTimes);
						// checkTimes 0 and 1 each send a request; on the third DoWork checkTimes
						// is 2, so the panel fails and polling stops.
						if(checkTimes <= 1)
						{
							checkTimes++;
							EventManager.Broadcast("GetFriendScoreInLevel", gameObject, false);
						}
						else
						{
							SetState(LeaderboardState.FAIL);
							bReLoad = false;
						}
					}					
				}
				else if(ServerSessionMgr.GetCurrState() == ServerSessionMgr.ServerSessionState.INIT_FAIL ||
					ServerSessionMgr.GetCurrState() == ServerSessionMgr.ServerSessionState.ERROR ||
					ServerSessionMgr.GetCurrState() == ServerSessionMgr.ServerSessionState.VERSION_ERROR ||
					ServerSessionMgr.GetCurrState() == ServerSessionMgr.ServerSessionState.NETWORK_ERROR)
				{
					// Any of these session failure states shows FAIL, while polling continues.
					SetState(LeaderboardState.FAIL);
				}
				else if(ServerSessionMgr.GetCurrState() != ServerSessionMgr.ServerSessionState.PLAYING)
				{
					// Any other session state that is not PLAYING keeps the loading page.
					SetState(LeaderboardState.LOADING);
				}
				else if(!FB.IsLoggedIn)
				{
					// Without network or a running HttpHandler, the outer else shows the login
					// page instead.
					SetState(LeaderboardState.LOGIN);
				}
			}
			else
				SetState(LeaderboardState.LOGIN);			
		}
	}

	bool OnFBDialogYes(string eventID, object origSource, bool paramBool, string paramString, params object[] paramEX)
	{
		SetState(LeaderboardState.LOADING);
		return true;
	}

	/// <summary>
	/// Stops polling so a later Update cannot replace the no-data page.
	/// </summary>
	bool ShowNoData(string eventID, object origSource, bool paramBool, string paramString, params object[] paramEX)
	{
		SetState(LeaderboardState.DATA_ERROR);
		bReLoad = false;
		return true;
	}

	/// <summary>
	/// Stricter than Update: the session must be exactly PLAYING, and a false return from
	/// GetFriendScoreInLevel shows FAIL.
	/// </summary>
	bool OnGetFriendScoreInLevel(string eventID, object origSource, bool paramBool, string paramString, params object[] paramEX)
	{
		Init();
		if(FB.IsLoggedIn && FB.UserId != string.Empty && FBMgr.instance.GetCurrState() == FBMgr.FB_State.PLAYING && ServerSessionMgr.GetCurrState() == ServerSessionMgr.ServerSessionState.PLAYING)
		{
			if(ServerSessionMgr.GetFriendScoreInLevel(APUIGame.s_UIGame.currStageName))
			{
				SetState(LeaderboardState.LOADING);
				DebugMenu.AddDebugMessage("GetFriendScoreInLevel Success!");	
			}
			else
			{
				SetState(LeaderboardState.FAIL);	
			}
		}		
		else
			SetState(LeaderboardState.LOGIN);

		return true;
	}

	/// <summary>
	/// paramEX carries ArrayLists of score dictionaries with "fb_id" and "score" keys.
	/// </summary>
	bool OnGetLevelScore(string eventID, object origSource, bool paramBool, string paramString, params object[] paramEX)
	{
		SetState(LeaderboardState.SHOW);
		ShowLeaderboardInfo(paramEX);
		bReLoad = false;
		return true;
	}

	/// <summary>
	/// Resets all six slots (no picture, row shown), picks which entries go in which slot, then
	/// hides unused slots.
	/// </summary>
	void ShowLeaderboardInfo(params object[] paramEX)
	{
		waitPictureLoading.Clear();
		for(int i = 1 ; i <= 6; i++)
		{
			EventManager.Broadcast("SetFriendPicture" + i, this, false, null);
			isShowFriend(i, true);
		}

		int index = 0;
		int count = 1;
		foreach(ArrayList allData in paramEX)
		{
			foreach(IDictionary scoredata in allData)
			{
				// index ends at the player's position, or at the list count if the player is
				// absent; it is declared outside the outer loop and is not reset between lists.
				string fbID = scoredata["fb_id"].ToString();
				if(fbID == FB.UserId)
				{
					break;
				}
				index++;
			}

			// Player absent from a list longer than six: top three, then the last three with rank
			// labels. With 10 entries, slots 4 to 6 get entries 7, 8, 9 ranked 8, 9, 10.
			if(index == allData.Count && index > 6)
			{
				for(int i = 0; i <= 2; i++)
				{
					IDictionary scoredata = (IDictionary)allData[i];
					if(scoredata!=null)
						loadingRankData(scoredata, count);
					count++;
				}
				for(int i = index - 3; i <= index-1; i++)
				{
					IDictionary scoredata = (IDictionary)allData[i];
					if(scoredata!=null)
						loadingRankData(scoredata, count, i+1);
					count++;
				}
				if(count > 6)
				{
					break;
				}
			}
			else if(index != allData.Count && index +1 > 5)
			{
				for(int i = 0; i <= 2; i++)
				{
					IDictionary scoredata = (IDictionary)allData[i];
					if(scoredata!=null)
						loadingRankData(scoredata, count);
					count++;				
				}
				if(index+1 != allData.Count)
				{
					for(int i = index - 1 ; i <= index +1; i++)
					{
						IDictionary scoredata = (IDictionary)allData[i];
						if(scoredata!=null)
							loadingRankData(scoredata, count, i+1);
						count++;
					}
				}
				else
				{
					for(int i = index - 2 ; i <= index; i++)
					{
						IDictionary scoredata = (IDictionary)allData[i];
						if(scoredata!=null)
							loadingRankData(scoredata, count, i+1);
						count++;
					}
				}
				if(count > 6)
				{
					break;
				}
			}
			else
			{
				// Short lists or a highly ranked player: entries fill slots in order, with no rank
				// label, until six slots are used.
				foreach(IDictionary scoredata in allData)
				{
					loadingRankData(scoredata, count);
					count++;
					if(count > 6)
					{
						break;
					}
				}
			}
			if(count > 6)
			{
				break;
			}
		}
		// Slots left after the loop are switched off.
		for(; count <= 6; count++)
			isShowFriend(count,false);
	}

	/// <summary>
	/// Passes bShow as the event flag to the "HideFriendRank" event of that slot.
	/// </summary>
	void isShowFriend(int rank, bool bShow)
	{
		EventManager.Broadcast("HideFriendRank" + rank, gameObject, bShow);
	}

	/// <summary>
	/// Fills one slot with name, score, send button, picture and, when order is given, a rank
	/// label; int.Parse throws if the score is not an integer.
	/// </summary>
	void loadingRankData(IDictionary scoredata, int rank, object order = null)
	{
		string fbID = scoredata["fb_id"].ToString();
		EventManager.Broadcast("SetFriendName" + rank, gameObject, true, FBMgr.instance.GetFriendName(fbID));
		int score = int.Parse(scoredata["score"].ToString());
		EventManager.Broadcast("SetFriendScore" + rank, gameObject, true, score.ToString());
		if(fbID == FB.UserId)
		{
			EventManager.Broadcast("HideSendButton" + rank, gameObject, true);
		}
		else
		{
			// The sent list is stored as friend ids joined by '|'; a friend already in it has the
			// send button hidden.
			string tempSendData = System.Convert.ToString(SaveSlot.instance.GetData(SaveSlot.savetype.SEND_FRIEND_ENERGY,null));
			string[] sendDatas = tempSendData.Split(new Char[]{'|'});
			bool bSent = false;
			foreach(string s in sendDatas)
			{
				if(fbID == s)
				{
					bSent = true;
					break;
				}
			}

			EventManager.Broadcast("HideSendButton" + rank, gameObject, bSent);
		}
		
		object[] objData = new object[1];
		Texture tex = FBMgr.instance.GetFriendPicture(fbID);
		if(tex!=null)
		{
			DebugMenu.AddDebugMessage("Friend Picture Set");
			objData[0] = tex;
			EventManager.Broadcast("SetFriendPicture" + rank, gameObject, true, string.Empty, objData);
			EventManager.Broadcast("ShowHeadLoading" + rank, gameObject, false);
		}
		else
		{
			// The slot keeps showing its loading head until UpdateState finds the picture; a later
			// fill of the same slot replaces the queued id.
			EventManager.Broadcast("ShowHeadLoading" + rank, gameObject, true);
			if(waitPictureLoading.ContainsKey(rank))
				waitPictureLoading[rank] = fbID;
			else
				waitPictureLoading.Add(rank, fbID);
		}

		if(order != null)
			EventManager.Broadcast("SetFriendRank"+rank, gameObject, true, order.ToString());
	}

	/// <summary>
	/// The source must be a GameObject whose first child UILabel holds the friend id; paramString
	/// is the slot rank used to update that row later.
	/// </summary>
	bool OnGetSendFriend(string eventID, object origSource, bool paramBool, string paramString, params object[] paramEX)
	{
		obj = (GameObject)origSource;
		objRank = paramString;
		UILabel friendID = obj.GetComponentInChildren<UILabel>();
		FBMgr.instance.SendReq(FBUtil.FB_RequestType.energy, SendCallBack, friendID.text);
		return true;
	}

	void SendCallBack(FBResult result)
	{
		// Unlocks before the error check, so the camera is released even when the request fails.
		NGUICameraLocker.UnlockFacebook();
		if(result.Error != null)
		{
			Debug.LogError(result.Error);
			return;
		}
		
		var dict = Json.Deserialize(result.Text) as Dictionary<string, object>;
		object value;
		// If none of the three keys is present, the reply still counts as a request and is
		// recorded.
		FBResultType resultType = FBResultType.request;
		if(dict.TryGetValue("request", out value))
		{
			resultType = FBResultType.request;
		}
		else if(dict.TryGetValue("cancelled", out value))
		{
			resultType = FBResultType.canelled;
		}
		else if(dict.TryGetValue("error", out value))
		{
			resultType = FBResultType.error;
		}
		
		if(resultType == FBResultType.request)
		{
			UILabel friendID = obj.GetComponentInChildren<UILabel>();
			string tempSendData = System.Convert.ToString(SaveSlot.instance.GetData(SaveSlot.savetype.SEND_FRIEND_ENERGY,null));
			// A stored "0" is replaced rather than appended to: "0" becomes "id1", then "id1"
			// becomes "id1|id2".
			if(tempSendData != "0")
			{
				tempSendData += "|"+ friendID.text;
			}
			else
			{
				tempSendData = friendID.text;
			}
			SaveSlot.instance.SaveData(SaveSlot.savetype.SEND_FRIEND_ENERGY, tempSendData);
			EventManager.Broadcast("HideSendButton" + objRank, gameObject, true);
			EventManager.Broadcast("ShowSendOver" + objRank, gameObject, true);
		}
		obj = null;
		objRank = null;
	}
}
