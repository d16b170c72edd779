/*
 * Builds a scrollable list of pending Facebook requests from SaveSlot, one spawned row per
 * request, and lets a single event switch the check state of all rows together. Start hides the
 * template, loads requests when the user is logged in and lays the list out. Spawn creates each
 * row under the grid or table and records it in ObjList, which UpdateReqMsg fills and
 * OnFBMsgCheckAll walks. RefreshUI must run after rows are added so the container and scroll view
 * place them.
 */
using UnityEngine;
using System.Collections.Generic;
using ThinkingSimple.Json;
using Telmeno;
using JSON = fastJSON.JSON;

public class RevMessageMgr : MonoBehaviour {
	public	GameObject	SpawnObj;
	public	int			testMessageNum;

	/// <summary>
	/// Holds every row Spawn creates, in creation order; rows destroyed since then are skipped by
	/// null checks, not removed.
	/// </summary>
	private List<GameObject>	ObjList = new List<GameObject>();

	Vector4	OrgPos;
	bool	m_bRePos = false;
	
	void	Start(){
		EventManager.AddEventListener(gameObject, "FBMsgCheckAll", OnFBMsgCheckAll);
		if (FB.IsLoggedIn) {
			UpdateReqMsg();
		}
		if (SpawnObj != null) {
			SpawnObj.SetActive(false);
			
			RefreshUI();
		}
	}
	void	OnDestroy() {
		EventManager.RemoveEventListener(gameObject, "FBMsgCheckAll", OnFBMsgCheckAll);
	}
	/// <summary>
	/// Works as a select-all switch: if any row's toggle is off, all rows are checked and unmarked
	/// for deletion; only when every row is already checked are they all unchecked and marked with
	/// m_bDel. With three rows where one is off, all three become checked. Rows without fbmsginfo
	/// are ignored, and an empty list does nothing.
	/// </summary>
	bool	OnFBMsgCheckAll(System.String eventID, System.Object origSource, bool paramBool, System.String paramString, object[] paramEX) {
		if (ObjList.Count > 0) {
			bool	bAllCheck = true;
			foreach (GameObject tObj in ObjList) {
				if (tObj != null) {
					fbmsginfo objInfo = tObj.GetComponentInChildren<fbmsginfo>();
					if (objInfo && !objInfo.toggle.value) {
						bAllCheck = false;
						break;
					}
				}
			}
			if (!bAllCheck) {
				foreach (GameObject tObj in ObjList) {
					if (tObj != null) {
						fbmsginfo objInfo = tObj.GetComponentInChildren<fbmsginfo>();
						if (objInfo) {
							objInfo.toggle.value = true;
							objInfo.m_bDel = false;
						}
					}
				}
			}
			else {
				foreach (GameObject tObj in ObjList) {
					if (tObj != null) {
						fbmsginfo objInfo = tObj.GetComponentInChildren<fbmsginfo>();
						if (objInfo) {
							objInfo.toggle.value = false;
							objInfo.m_bDel = true;
						}
					}
				}
			}
		}

		return true;
	}
	[ContextMenu("Test")]
	void	Test() {
		Spawn();
		RefreshUI();
	}
	void	UpdateReqMsg() {
		Debug.Log("UpdateReqMsg0");
		if (SaveSlot.instance.GetFBReqCount() > 0) {
			Dictionary<string, object> tDic = SaveSlot.instance.GetFBreqs();
			foreach (KeyValuePair<string, object> p in tDic) {
				Dictionary<string, object> data = p.Value as Dictionary<string, object>;
				object tObj;
				// Requests without a data entry get no row.
				if (data.TryGetValue("data", out tObj)) {
					Dictionary<string, object> objFrom = (Dictionary<string, object>)data["from"];
					GameObject tSpawnObj = Spawn();
					UpdateInfo(tSpawnObj, p.Key, (string)tObj, (string)objFrom["id"]);
					
					string tMsg = string.Empty;
					// Text from this fixed sender id is shown as stored; for any other sender, the
					// friend's name is substituted into the localized message.
					if ((string)objFrom["id"] == "000000000000000") {
						tMsg = (string)data["message"];
					}
					else {
						ConversationTextManager.SetOverrideText("RequestUser", FBMgr.instance.GetFriendName((string)objFrom["id"]));
						tMsg = ConversationTextManager.GetText((string)data["message"], true);
					}

					UpdateText(tSpawnObj, tMsg);
					
					UpdateHeadTexture(tSpawnObj, (string)objFrom["id"]);
				}
			}
		}
		RefreshUI();
	}
	void	RefreshUI() {
		UIGrid	tGrid = gameObject.GetComponentInChildren<UIGrid>();
		if (tGrid != null) {
			tGrid.Reposition();
		}
		else {
			UITable tTable = GetComponentInChildren<UITable>();
			if (tTable != null) {
				tTable.Reposition();
			}
		}
		UIScrollView tScrollView = gameObject.GetComponentInChildren<UIScrollView>();
		if (tScrollView != null) {
			tScrollView.ResetPosition();
		}
	}
	void	UpdateInfo(GameObject obj, string id, string data, string fromFBId) {
		fbmsginfo tInfo = obj.GetComponentInChildren<fbmsginfo>();
		if (tInfo != null) {
			tInfo.m_id = id;
			tInfo.m_data = data;
			tInfo.m_fromFBId = fromFBId;
		}
	}
	void	UpdateText(GameObject obj, string msg) {
		UILabel tLabel = obj.GetComponentInChildren<UILabel>();
		if (tLabel) {
			tLabel.text = msg;
		}
	}
	void	UpdateHeadTexture(GameObject obj, string id) {
		ChangeTexture tTexture = obj.GetComponentInChildren<ChangeTexture>();
		if (tTexture) {
			tTexture.SetTexture(id);
		}
	}
	/// <summary>
	/// Runs RefreshUI once on the first frame after m_bRePos is set.
	/// </summary>
	void	Update() {
		if (m_bRePos) {
			m_bRePos = false;
			RefreshUI();
		}
	}
	GameObject	GetCurrCamObj() {
		GameObject	tResult = null;
		tResult = gameObject;
		return	tResult;
	}
	/// <summary>
	/// Uses the same grid-then-table order as RefreshUI, so new rows are parented to the container
	/// that gets repositioned.
	/// </summary>
	GameObject	Spawn() {
		GameObject	tParent = gameObject;
		UIGrid tGrid = GetComponentInChildren<UIGrid>();
		if (tGrid != null) {
			tParent = tGrid.gameObject;
		}
		else {
			UITable tTable = GetComponentInChildren<UITable>();
			if (tTable != null) {
				tParent = tTable.gameObject;
			}
		}
		
		GameObject tResult = EventToUISpawner.SpawnUI(SpawnObj, tParent, null);
		ObjList.Add(tResult);
		return	tResult;
	}
}
