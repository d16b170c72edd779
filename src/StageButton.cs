/*
 * Drives one stage button on a map, using the GameObject's name as the stage key for unlock state,
 * saved stars, challenge grade and the friends shown at that stage. Start draws the state and
 * listens for sync and friend-data events that redraw it. All visuals change through events sent
 * to the star, background and friend-slot children. Friend pictures arrive late, so Update keeps
 * polling UpdateFriendPicture until the first three entries are handled.
 */
using UnityEngine;
using System.Collections;
using System;
using ThinkingSimple.Json;
using Telmeno;

public class StageButton : MonoBehaviour {
	public	GameObject	m_starParentObject;
	public	GameObject	m_backgroundObject;
	public	GameObject	m_friendAtLevelParent;
	bool	m_isLock = false;
	bool	m_bPictureSeted = false;

	void Start () {
		UpdateStageInfo();
		EventManager.AddEventListener(gameObject, "GetFriendDataFinish", ShowFriendAtLevel);
		EventManager.AddEventListener(gameObject, "SyncDataFinish", EventSyncDataFinish);
	}
	void	OnDestroy() {
		EventManager.RemoveEventListener(gameObject, "GetFriendDataFinish", ShowFriendAtLevel);
		EventManager.RemoveEventListener(gameObject, "SyncDataFinish", EventSyncDataFinish);
	}
	/// <summary>
	/// Fills friend slots from 0 upward, skipping the player's own id and friends whose picture is
	/// not yet loaded, so used slots stay packed. It then hides the remaining slots up to slot 2.
	/// With two usable friends, slots 0 and 1 are set and slot 2 is hidden.
	/// </summary>
	bool	ShowFriendAtLevel(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX) {
		Debug.Log("ShowFriendAtLevel()");
		if (m_friendAtLevelParent != null) {
			int tCount = 0;
			if (FB.IsLoggedIn && FB.UserId != null) {
				ArrayList	tFList = ServerSessionMgr.GetFriendAtLevel(name);
				if (tFList != null) {
					for (int i = 0; i < tFList.Count; i++) {
						DebugMenu.AddDebugMessage("FriendAt["+name+"]:"+tFList[i].ToString()+"||"+FB.UserId);
						
						string	idStr = Convert.ToString(tFList[i]);
						if (idStr != FB.UserId) {
							object[]	argv = new object[1];
							argv[0] = FBMgr.instance.GetFriendPicture(idStr);
							if (argv[0] != null){
								EventManager.SendObjectEvent(m_friendAtLevelParent, "HideFriendAtLevel" + tCount, gameObject);
								EventManager.SendObjectEvent(m_friendAtLevelParent, "SetFriendAtLevel" + tCount, gameObject, true, "", argv);
								tCount++;
							}
	
						}
					}
				}
			}
			for (; tCount < 3; tCount++) {
				EventManager.SendObjectEvent(m_friendAtLevelParent, "HideFriendAtLevel" + tCount, gameObject, false);
			}
		}
	
		return true;
	}
	bool	EventSyncDataFinish(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX) {
		UpdateStageInfo();
		return true;
	}
	void	UpdateStageInfo() {
		if (m_backgroundObject != null) {
			bool tResult = CheckUnlock.instance.Stage(name);
			if (tResult == false) {
				m_isLock = true;
				EventManager.SendObjectEvent(m_backgroundObject, "SetDark", gameObject, false);
				EventManager.SendObjectEvent(gameObject, "SetLock", gameObject);
				// A locked stage shows no stars and turns off the first trophy.
				for (int i = 1; i <= 3; i++) {
					EventManager.SendObjectEvent(m_starParentObject, "SetShowStar" + i, gameObject, false);
				}
				EventManager.SendObjectEvent(m_starParentObject, "SetStageTrophy1", gameObject, false);
			}
			else {
				EventManager.SendObjectEvent(gameObject, "SetLock", gameObject, false);
				
				int starCount = Convert.ToInt32(SaveSlot.instance.GetData(SaveSlot.savetype.STARFOUND, name, 0));
				for (int i = 1; i <= 3; i++) {
					// Stars are lit up to the saved count: a count of 2 shows stars 1 and 2 and
					// hides star 3.
					EventManager.SendObjectEvent(m_starParentObject, "SetShowStar" + i, gameObject, (i <= starCount));
				}
				int	hardLevel = Convert.ToInt32(SaveSlot.instance.GetData(SaveSlot.savetype.CHALLENGE_GRADE, gameObject.name, 0));
				// The event name carries the grade, so grade 0 sends SetStageTrophy0.
				EventManager.SendObjectEvent(m_starParentObject, "SetStageTrophy" + hardLevel.ToString(), gameObject, true);
				if (hardLevel > 0) {
					EventManager.SendObjectEvent(m_backgroundObject, "SetChallenge", gameObject, true);
				}
				else {
					EventManager.SendObjectEvent(m_backgroundObject, "SetChallenge", gameObject, false);
				}
			}
		}
		// Called directly with no event data so the friend slots are redrawn along with the stage
		// state.
		ShowFriendAtLevel(string.Empty, null, true, string.Empty, null);
	}
	/// <summary>
	/// Unlike ShowFriendAtLevel, each of the first three list entries maps to the slot with the
	/// same index. An entry counts as finished if it is the player or its picture is loaded. Once
	/// every entry up to three is finished, or the list is empty, m_bPictureSeted stops further
	/// polling. A list of two with one picture still loading leaves finishCount at 1, so the next
	/// frame tries again.
	/// </summary>
	void	UpdateFriendPicture() {
		if (FB.IsLoggedIn && FB.UserId != null && (m_bPictureSeted == false)) {
			int	tCount = 0;
			ArrayList	tFList = ServerSessionMgr.GetFriendAtLevel(name);
			if (tFList != null) {
				int finishCount = 0;
				// count must be < 3
				tCount = 0;
				for (; (tCount < tFList.Count) && (tCount < 3); tCount++) {
					object[]	argv = new object[1];
					
					string idStr = Convert.ToString(tFList[tCount]);
					if (idStr != FB.UserId) {
						argv[0] = FBMgr.instance.GetFriendPicture(idStr);
						
						if (argv[0] != null){
							finishCount++;
							EventManager.SendObjectEvent(m_friendAtLevelParent, "HideFriendAtLevel" + tCount, gameObject);
							Debug.Log("SetFriendAtLevel" + tCount);
							EventManager.SendObjectEvent(m_friendAtLevelParent, "SetFriendAtLevel" + tCount, gameObject, true, "", argv);
						}
					} else {
						finishCount++;
					}
				}
				if (finishCount == tFList.Count || finishCount == 3 || tFList.Count == 0) {
					m_bPictureSeted = true;
					Debug.Log("xxx finish:" + name);
					Debug.Log("xxx friendList.Count:" + tFList.Count);
				}
			}
		}
	}
	void Update () {
		// Re-sends SetLock each frame while a locked button's collider is on.
		if (m_isLock && collider.enabled) {
			EventManager.SendObjectEvent(gameObject, "SetLock", gameObject);
		}
		UpdateFriendPicture();
	}
}
