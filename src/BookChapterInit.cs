/*
 * Drives one chapter book on the chapter menu: its lock, dark and completion-panel state, the star
 * and challenge percentages on its labels, and the friend pictures shown on it. Start draws the
 * first state and registers event handlers, and OnDestroy removes the same handlers. Update keeps
 * retrying ShowFriendAtChapter until every friend found in the chapter's levels has a picture, and
 * hides them all if the login is lost. The static m_bNeedShowPicture is shared by every book, so a
 * show or hide request reaches all of them.
 */
using UnityEngine;
using Telmeno;
using System;
using System.Collections;

public class BookChapterInit : MonoBehaviour
{
	public GameObject m_lockerObject;
	public GameObject m_effectUnlock;
	public GameObject m_labelBookTitle;
	public GameObject m_bookCompletePanel;
	public GameObject m_labelCompletement;
	public GameObject m_labelChallengeComplete;
	public GameObject m_playerOnBook;
	public Animation m_bookAnimation;
	public GameObject[] m_friendList;
	public Camera m_cameraNear;
	public Camera m_cameraFar;
	
	/// <summary>
	/// True once the friend slots have been filled, or there were no friends to show; while false,
	/// Update keeps retrying.
	/// </summary>
	private bool m_bSetPicture;
	/// <summary>
	/// Static, so the flag is shared by every BookChapterInit: HideAllFriendPicture on any book
	/// stops the retries on all of them.
	/// </summary>
	static private bool m_bNeedShowPicture = false;
	/// <summary>
	/// Keeps the "dark" branch of UpdateBookUnlockState from sending SetBookDark again on every
	/// sync.
	/// </summary>
	private bool m_bookDarkFinish = false;
	/// <summary>
	/// Friend ids collected for this chapter, rebuilt by GetFriendsinChapter on each attempt.
	/// </summary>
	private ArrayList m_showfriends;
	// Use this for initialization
	void Start ()
	{
		if ((GlobalValue.facebookLoginFlag==true))
		{
			m_bSetPicture = false;
			m_bNeedShowPicture = true;
		}
	
		UpdateBookUnlockState();
		
		if (m_labelBookTitle != null) {
			EventManager.SendObjectEvent(m_labelBookTitle, "SetBookTitle", this.gameObject, true, this.name);
		}
		if (m_friendList != null) {
			for (int i=0;i<m_friendList.Length;i++) {
				m_friendList[i].SetActive(false);
			}
		}

		// Must exist before OnCompletement and the first Update, since GetFriendsinChapter clears
		// it.
		m_showfriends = new ArrayList();
		// Fills the percentage labels once at startup; later refreshes come through the
		// SetCompletement event.
		OnCompletement(string.Empty, null, true, string.Empty, null);
		
		EventManager.AddEventListener(this.gameObject, "SetCompletement", OnCompletement);
		EventManager.AddObjectEventListener(this.gameObject, "UnlockChapter", EventUnlockChapter);
		EventManager.AddObjectEventListener(this.gameObject, "StartPlayerScale", EventStartPlayerScale);
		EventManager.AddEventListener(this.gameObject, "SyncDataFinish", EventSyncDataFinish);
		EventManager.AddEventListener(this.gameObject, "ShowAllFriendPicture", EventShowAllFriendPicture);
		EventManager.AddEventListener(this.gameObject, "HideAllFriendPicture", EventHideAllFriendPicture);

	}
	
	/// <summary>
	/// The first branch runs every frame while friend pictures are still missing. The second keeps
	/// calling HideAllFriendPicture each frame while logged out, because HideAllFriendPicture
	/// leaves m_bSetPicture true.
	/// </summary>
	void Update() {
		if ((m_bSetPicture == false)&&(m_bNeedShowPicture))
		{
			ShowFriendAtChapter();
		}
		else if ((m_bSetPicture)&&(FBMgr.instance != null)&&(FBMgr.instance.CheckLogin() == false))
		{
			HideAllFriendPicture();
		}
	}

	void OnDestroy()
	{
		EventManager.RemoveEventListener(this.gameObject, "SetCompletement", OnCompletement);
		EventManager.RemoveObjectEventListener(this.gameObject, "UnlockChapter", EventUnlockChapter);
		EventManager.RemoveObjectEventListener(this.gameObject, "StartPlayerScale", EventStartPlayerScale);
		EventManager.RemoveEventListener(this.gameObject, "SyncDataFinish", EventSyncDataFinish);
		EventManager.RemoveEventListener(this.gameObject, "ShowAllFriendPicture", EventShowAllFriendPicture);
		EventManager.RemoveEventListener(this.gameObject, "HideAllFriendPicture", EventHideAllFriendPicture);
	}
	
	/// <summary>
	/// State 2 removes the locker and shows the completion panel, and state 1 plays the locker's
	/// ready-to-unlock animation. In both cases the book is set back to light and the dark guard is
	/// cleared. Any other state darkens the book, but only once until one of the first two states
	/// is seen again.
	/// </summary>
	void UpdateBookUnlockState() {
		int state = CheckUnlock.instance.Chapter(this.name);

		if (state == 2) {	//CheckUnlock.STATE_NOT_COMPLETE
			if(m_lockerObject!=null) {
				EventManager.SendObjectEvent(m_lockerObject, "DestroyLocker", this.gameObject, true, string.Empty);
			}
			if (m_bookCompletePanel != null) {
				m_bookCompletePanel.SetActive(true);
			}
			EventManager.SendObjectEvent(this.gameObject, "SetBookDark", this.gameObject, false, string.Empty);
			m_bookDarkFinish = false;
		}	
		else if (state == 1) {	//CheckUnlock.STATE_UNLOCKABLE
			if (m_bookCompletePanel != null) {
				m_bookCompletePanel.SetActive(false);
			}
			EventManager.SendObjectEvent(m_lockerObject, "AnimReadyUnlock", this.gameObject, true, string.Empty);
			//ブック開けるときはマストで本けす
			EventManager.SendObjectEvent(this.gameObject, "SetBookDark", this.gameObject, false, string.Empty);
			m_bookDarkFinish = false;
		}
		else {
			if (m_bookCompletePanel != null) {
				m_bookCompletePanel.SetActive(false);
			}
			if (m_bookDarkFinish==false) {
				EventManager.SendObjectEvent(this.gameObject, "SetBookDark", this.gameObject, true, string.Empty);
				m_bookDarkFinish = true;
			}
		}
	}

	/// <summary>
	/// Gathers friend ids from every level in this chapter, skipping the player's own id. It stops
	/// as soon as the count reaches the number of picture slots, so m_showfriends never holds more
	/// ids than there are slots.
	/// </summary>
	void GetFriendsinChapter()
	{
		int friendFoundCount = 0;
		m_showfriends.Clear();
		
		ChapterInfo chapterInfo = LevelInfoManager.instance.GetChapterInfo (this.gameObject.name);
		foreach (LevelInfo levelInfo in chapterInfo.stageList)
		{
			ArrayList friendList = ServerSessionMgr.GetFriendAtLevel(levelInfo.LevelName);
			if (friendList == null)
				continue;
			for (int i=0; i<friendList.Count; i++)
			{
				if (Convert.ToString(friendList[i]) != FB.UserId)
				{
					m_showfriends.Add(friendList[i]);
					friendFoundCount ++;

					if (m_friendList != null)
					{
						if (friendFoundCount >= m_friendList.Length)
							return;
					}
				}
			}
		}

		return;
	}

	/// <summary>
	/// Does nothing until both the Facebook and server sessions report PLAYING, so Update
	/// effectively polls until they are ready. Friends with a loaded picture fill the slots in
	/// order. For example, 3 friends of whom only 2 have pictures leave foundpos at 2, which is not
	/// 3. m_bSetPicture then stays false, the leftover slots are not hidden yet, and the whole pass
	/// runs again next frame.
	/// </summary>
	void ShowFriendAtChapter()
	{

		if (FBMgr.instance == null)
			return;
		if (m_friendList == null)
			return;
		if (FBMgr.instance.GetCurrState () == FBMgr.FB_State.PLAYING) {
				if (ServerSessionMgr.GetCurrState () == ServerSessionMgr.ServerSessionState.PLAYING) {
						GetFriendsinChapter ();
						int foundpos = 0;
						if (m_showfriends.Count > 0) {
							Debug.Log ("xxx m_showfriends:"+m_showfriends.Count.ToString());
								for (int i=0; i<m_showfriends.Count; i++) {
										if (Convert.ToString (m_showfriends [i]) != FB.UserId) {
												object[] param = new object[1];
												param [0] = FBMgr.instance.GetFriendPicture (m_showfriends [i].ToString ());
												if (param [0] != null) {
														//找到了有貼圖
														Debug.Log ("xxx find fbid:" + m_showfriends [i].ToString () + " in " + this.name);
														m_friendList [foundpos].SetActive (true);
														EventManager.SendObjectEvent (m_friendList [foundpos], "SetTexture", this.gameObject, true, string.Empty, param);
														EventManager.SendObjectEvent (m_friendList [foundpos], "ShowFriend", this.gameObject, true);
														foundpos++;
												} else {
														//有找到FB,但是沒載到貼圖
														Debug.Log ("xxx cant find fbid:" + m_showfriends [i].ToString () + " in " + this.name);
												}
										} else {
												//找到了自己
												Debug.Log ("xxx find me fbid:" + m_showfriends [i].ToString () + " in " + this.name);
										}
								}
								if (foundpos == m_showfriends.Count) {
										m_bSetPicture = true;
								}
						} else {
								//這關卡沒有人
								m_bSetPicture = true;
						}
						//把剩下找不到人或不需要用的關掉
						if (m_bSetPicture) {
								// Turns off every slot after the last one that was filled, so
								// pictures from an earlier pass do not stay on screen.
								for (int j = foundpos; j < m_friendList.Length; j++) {
										Debug.Log ("xxx friendFound:" + j.ToString () + this.name);
										Debug.Log ("xxx hide friend:" + m_friendList [j].ToString ());
										m_friendList [j].SetActive (false);
								}
						}
				}
		}
	}

	/// <summary>
	/// Counts only levels whose Enable is "TRUE" and caps each level's stars and challenge grade at
	/// 3. It then uses integer division, so the result rounds down. For example, 4 enabled levels
	/// with 7 stars give 700 / 12 = 58, shown as "58%". A chapter with no enabled levels shows 0%.
	/// </summary>
	bool OnCompletement(string eventID, object origSource, bool paramBool, string paramString, object[] paramEX)
	{
		//全クリ率表示
		ChapterInfo chapterInfo = LevelInfoManager.instance.GetChapterInfo (this.name);
		int enable_levelnum = 0;
		int starnum = 0;
		int challengenum = 0;
		foreach (LevelInfo levelInfo in chapterInfo.stageList)
		{
			if(levelInfo.Enable == "TRUE"){
				enable_levelnum++;
				int star = Convert.ToInt32(SaveSlot.instance.GetData(SaveSlot.savetype.STARFOUND, levelInfo.LevelName, 0));
				if (star>3)	{
					star = 3;
				}
				starnum += star;
				int challenge = Convert.ToInt32(SaveSlot.instance.GetData(SaveSlot.savetype.CHALLENGE_GRADE, levelInfo.LevelName, 0));
				if (challenge>3)	{
					challenge = 3;
				}
				challengenum += challenge;
			}
		}
		
		int percenatage = (enable_levelnum > 0) ? starnum * 100 / (enable_levelnum * 3) : 0;
		// The completion panel is only ever switched on here, never off, so a 0% result leaves it
		// as UpdateBookUnlockState set it.
		if (percenatage > 0) {		//どれか一つでも★入ってたら
			if (m_bookCompletePanel != null) {
				m_bookCompletePanel.SetActive(true);
			}
		}
		//一つでも入ってたら表示させる
		if (m_labelCompletement != null) {
			EventManager.SendObjectEvent(m_labelCompletement, "SetBookComplete", this.gameObject, true, percenatage.ToString() + "%");
		}
		int percenatage1 = (enable_levelnum > 0) ? challengenum * 100 / (enable_levelnum * 3) : 0;
		if (m_labelChallengeComplete != null) {
			EventManager.SendObjectEvent(m_labelChallengeComplete, "SetChallengeComplete", this.gameObject, true, percenatage1.ToString() + "%");
		}

		return true;
	}

 
	/// <summary>
	/// Plays the unlock animation and effect, then sends SetCompletement to this same object so
	/// OnCompletement refreshes the labels on the panel that has just been shown.
	/// </summary>
	bool EventUnlockChapter(string eventID, object origSource, bool paramBool, string paramString, object[] paramEX)
	{
		if(m_lockerObject!=null) {
			EventManager.SendObjectEvent(m_lockerObject, "AnimUnlock", this.gameObject, true, string.Empty);
			EventManager.SendObjectEvent(m_effectUnlock, "ShowUnlockEffect", this.gameObject, true, string.Empty);
		}
		if (m_bookCompletePanel != null) {
			m_bookCompletePanel.SetActive(true);
			EventManager.SendObjectEvent(this.gameObject, "SetCompletement", this.gameObject, true, string.Empty);
		}
		
		return true;
	}
	
	/// <summary>
	/// Re-reads the unlock state after a data sync, since the saved progress may have changed.
	/// </summary>
	bool EventSyncDataFinish(string eventID, object origSource, bool paramBool, string paramString, object[] paramEX)
	{
		
		UpdateBookUnlockState();
		return true;
	}
	
	bool EventStartPlayerScale(string eventID, object origSource, bool paramBool, string paramString, object[] paramEX)
	{
		if (m_playerOnBook != null) {
			EventManager.SendObjectEvent(m_playerOnBook, "StartScale", this.gameObject, true, string.Empty);
		}
		
		return true;
	}
	
	/// <summary>
	/// Resets both flags so Update starts a fresh ShowFriendAtChapter pass on the next frame.
	/// </summary>
	bool EventShowAllFriendPicture(string eventID, object origSource, bool paramBool, string paramString, object[] paramEX)
	{
		m_bSetPicture = false;
		m_bNeedShowPicture = true;
		return true;
	}

	bool EventHideAllFriendPicture(string eventID, object origSource, bool paramBool, string paramString, object[] paramEX)
	{
		HideAllFriendPicture();
		return true;
	}

	/// <summary>
	/// Clears the shared show flag first, so no book retries showing pictures until a new show
	/// request arrives. Each slot is deactivated and sent SetTexture and ShowFriend with false.
	/// </summary>
	void HideAllFriendPicture()
	{
		m_bNeedShowPicture = false;
		int count = m_friendList.Length;
		for (int i=0;i<count; i++) {
			m_friendList[i].SetActive(false);
			EventManager.SendObjectEvent(m_friendList[i], "SetTexture", this.gameObject, false, string.Empty);
			EventManager.SendObjectEvent(m_friendList[i], "ShowFriend", this.gameObject, false);
		}
	}

	public Animation GetBookAnimation()
	{
		return m_bookAnimation;
	}
}
