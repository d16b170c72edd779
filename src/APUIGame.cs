/*
 * Runs the game's top-level UI flow as one Unity component that survives scene loads. At startup
 * it broadcasts the initial-loading state. It then waits for init completions or a time limit,
 * loads the main-menu scene asynchronously, and broadcasts the next state. Most of its behaviour
 * lives in EventManager handlers, which Awake registers and OnDestroy removes. These handlers
 * share currStageName, which connects stage-info display, energy-checked play requests,
 * extra-stage purchases and scene loads. Every scene change through UIGameLoadLevel locks the UI
 * and runs LoadLevelAsync, which clears bLoading when done. Update also manages screen sleep, the
 * state fields and the Escape/back key.
 */
using System;
using UnityEngine;
using System.Collections;

using Telmeno;

public class APUIGame : MonoBehaviour
{
	/// <summary>
	/// Set by the first instance's Awake. A later instance logs an error and destroys its own
	/// component, and OnDestroy unregisters listeners only when the dying instance is the one
	/// stored here.
	/// </summary>
	public static APUIGame s_UIGame;

	/// <summary>
	/// EventLeaveInitLoading destroys the init loading panel only when the loaded level is not this
	/// scene.
	/// </summary>
	public string m_firstInitScene = "main2";
	/// <summary>
	/// Loaded by LoadMainMenu, GoMainMenu, PageBack and NoLifeGoFarm, and compared with
	/// Application.loadedLevelName so the menu is not reloaded while already shown.
	/// </summary>
	public string m_mainMenuScene = "MainMenu";
	/// <summary>
	/// LoadLevelAsync shows the load-screen panel only when this is true and the current level is
	/// not "main".
	/// </summary>
	public bool useLoadingScreen = false;

	/// <summary>
	/// Lock and Pause broadcast these event names; each method does nothing when its name is null.
	/// </summary>
	public string uiLockEvent = "UIGameLocker";
	public string pauseEvent = "GamePause";

	/// <summary>
	/// Broadcast once by ForceStart. secondGameState is chosen there and broadcast later by
	/// InitFinished.
	/// </summary>
	private string firstGameState = "UIGame.InitLoading";
	private string secondGameState;

	private float currTime = 0.0f;
	/// <summary>
	/// Each UIGameInitComplete event decrements this; Update calls Init once it is zero or less.
	/// Starting from 1, a single completion is enough.
	/// </summary>
	private int initCount = 1;
	/// <summary>
	/// Guards Init so it runs only once. FakeInit sets it without loading anything.
	/// </summary>
	private bool bInit = false;
	private bool bStart = false;
	/// <summary>
	/// True while a level load is in progress. LoadMainMenu polls it, and LoadLevelAsync clears it
	/// as its last step.
	/// </summary>
	public bool bLoading = false;
	/// <summary>
	/// Compared with Time.realtimeSinceStartup, so after 60 seconds from app start Update calls
	/// Init even if init events are still pending.
	/// </summary>
	private float forceInitTime = 60f;

	/// <summary>
	/// Static, so it is kept across scenes and instances; SendLoadMapEvent builds its event name
	/// from it.
	/// </summary>
	private static string sCurrChapterName 	= System.String.Empty;

	public static void SetCurrChapter (string name)
	{
		sCurrChapterName = name;
	}

	public static string GetCurrChapter ()
	{
		return sCurrChapterName;
	}

	/// <summary>
	/// Reads UICamera.eventHandler on every access, so the result follows whichever handler is
	/// current at that moment.
	/// </summary>
	private GameObject NGUICamera
	{
		get
		{
			return UICamera.eventHandler.gameObject;
		}
		set
		{
		}
	}

	/// <summary>
	/// Returns the first registered UIRoot's game object, or null when no UIRoot is in the list.
	/// </summary>
	private GameObject NGUIRoot
	{
		get
		{
			return (UIRoot.list.Count > 0) ? UIRoot.list[0].gameObject : null;
		}
		set
		{
		}
	}

	/// <summary>
	/// Runs only once, guarded by bStart. When no object tagged PuzzleGame exists, the next state
	/// becomes UIGame.MainMenu and Update later runs Init. When one exists, the caller's gameState
	/// is kept and FakeInit marks init done, so the main-menu load is skipped. Either way the game
	/// is then paused.
	/// </summary>
	public void ForceStart (string gameState = "UIGame.Gameplay")
	{
		if (bStart) {
			return;
		}

		bStart = true;
		EventManager.Broadcast (firstGameState, this, true);
		if (GameObject.FindGameObjectWithTag ("PuzzleGame") == null) {
			secondGameState = "UIGame.MainMenu";
		} else {
			secondGameState = gameState;
			FakeInit ();
		}

		Pause (true);
	}

	/// <summary>
	/// Calls ForceStart with its default state, "UIGame.Gameplay"; any later ForceStart call
	/// returns at once.
	/// </summary>
	private void Start ()
	{
		ForceStart ();
	}
	
	private void FakeInit()
	{
		bInit = true;
	}

	/// <summary>
	/// StartCoroutine runs LoadMainMenu up to its first yield before returning. By the time bInit
	/// is set, bLoading is already true and UIGameLoadLevel has already been broadcast.
	/// Announcement info is then cleared with null.
	/// </summary>
	private void Init ()
	{
		if (bInit) {
			return;
		}

		StartCoroutine (LoadMainMenu ());
		bInit = true;

		ServerAnnouncementPanel.SetAnnouncementInfo (null);
	}

	/// <summary>
	/// Broadcasts the state chosen in ForceStart. The debug message is written only for the
	/// main-menu case.
	/// </summary>
	private void InitFinished ()
	{
		if (secondGameState == "UIGame.MainMenu")
			DebugMenu.AddDebugMessage ( "InitFinished to UIGame.MainMenu (APUIGame)");
		
		EventManager.Broadcast (secondGameState, this, true);
	}

	/// <summary>
	/// bLoading is set before the broadcast so the wait loop cannot exit before the load starts.
	/// The loop checks every 0.5 seconds until LoadLevelAsync clears it, and only then is the
	/// second state broadcast.
	/// </summary>
	private IEnumerator LoadMainMenu ()
	{
		bLoading = true;
		EventManager.Broadcast ("UIGameLoadLevel", this, true, m_mainMenuScene);
		while (bLoading) {
			yield return new WaitForSeconds (0.5f);
		}
		InitFinished ();
	}

	/// <summary>
	/// DontDestroyOnLoad keeps this object through every scene load, which the level-loading
	/// coroutines rely on. Destroy(this) on a duplicate removes only that component, not its game
	/// object. Every listener added here must also be removed in OnDestroy.
	/// </summary>
	void Awake ()
	{
		DontDestroyOnLoad (this.gameObject);

		if (s_UIGame == null) {
			s_UIGame = this;

			EventManager.AddEventListener (null, "UIGameInitComplete", UIGameInitComplete);
			// Unlike the others, this listener is registered against this.gameObject, and the
			// matching removal in OnDestroy passes the same object.
			EventManager.AddEventListener (this.gameObject, "UIGame.Map", UIGameMap);
			EventManager.AddEventListener (null, "UIGameLoadLevel", OnLoadLevel);
			EventManager.AddEventListener (null, "ActiveStageInfo", ActiveStageInfo);
			EventManager.AddEventListener (null, "StageInfo-Play", StageInfoPlay);
			EventManager.AddEventListener (null, "StageInfoStart", StageInfoStart);
			EventManager.AddEventListener (null, "LikePressed", EventLikePressed);
			EventManager.AddEventListener (null, "ActiveStageInfoExtra", ActiveStageInfoExtra);
			EventManager.AddEventListener (null, "StageInfoExtraStart", StageInfoExtraStart);
			EventManager.AddEventListener (null, "StageInfoExtra-Play", StageInfoExtraPlay);
			EventManager.AddEventListener (null, "StageInfoExtra-Buy", StageInfoExtraBuy);
			EventManager.AddEventListener (null, "UIGameLoadFrontEnd", UIGameLoadFrontEnd);
			EventManager.AddEventListener (null, "CheckTestClear", EventCheckTestClear);
			EventManager.AddEventListener (null, "GoEnquete", EventGoEnquete);
			EventManager.AddEventListener (null, "ShowStageInfo", EventShowStageInfo);
			EventManager.AddEventListener (null, "FriendDataStart", EventFriendDataStart);

			EventManager.AddEventListener (null, "GoMainMenu", EventGoMainMenu);
			EventManager.AddEventListener (null, "PageBack", EventPageBack);
            EventManager.AddEventListener(null, "LeaveInitLoading", EventLeaveInitLoading);
			EventManager.AddEventListener (null, "NoLifeGoFarm", EventNoLifeGoFarm);

			EventManager.AddEventListener (null, "StoryOpen", LoadStoryOpenPanel);
			EventManager.AddEventListener (null, "StoryFinishPlay", EventStoryFinishPlay);
			EventManager.AddEventListener (null, "CheckEnergyBookUnlock", EventCheckEnergyBookUnlock);
			EventManager.AddEventListener (null, "CheckMenuItemUnlock", EventCheckMenuItemUnlock);
			EventManager.AddEventListener (null, "EventRevertStage", EventRevertStage);
			EventManager.AddEventListener (null, "UpdateMoneyLabel", EventUpdateMoneyLabel);
			EventManager.AddEventListener (null, "UpdatePlayerTotalStar", EventUpdatePlayerTotalStar);
			EventManager.AddEventListener (null, "AddEXP", EventAddEXP);
			// AddHints, AddArrows and AddSkipToken all share EventAddItem, which tells them apart
			// by eventID.
			EventManager.AddEventListener (null, "AddHints", EventAddItem);
			EventManager.AddEventListener (null, "AddArrows", EventAddItem);
			EventManager.AddEventListener (null, "AddSkipToken", EventAddItem);
			EventManager.AddEventListener (null, "ExtraStageTutorialStart", EventExtraStageTutorialStart);
			EventManager.AddEventListener (null, "ExtraStageTutorialEnd", EventExtraStageTutorialEnd);
			EventManager.AddEventListener (null, "OnExtraChapterEnter", EventOnExtraChapterEnter);
			EventManager.AddEventListener (null, "OnExtraChapterExit", EventOnExtraChapterExit);

			EventManager.AddEventListener (null, "ExtraDownloadStart", EventExtraDownloadStart);
			EventManager.AddEventListener (null, "ExtraDownloadBegin", EventExtraDownloadBegin);
		} else {
			Debug.LogError ("Protect Sigleton " + this);
			Destroy (this);
		}
	}

	/// <summary>
	/// A duplicate instance never registered anything, so it returns before touching EventManager.
	/// </summary>
	void OnDestroy ()
	{
		if (s_UIGame != this)
			return;

		EventManager.RemoveEventListener (null, "UIGameInitComplete", UIGameInitComplete);
		EventManager.RemoveEventListener (this.gameObject, "UIGame.Map", UIGameMap);
		EventManager.RemoveEventListener (null, "UIGameLoadLevel", OnLoadLevel);
		EventManager.RemoveEventListener (null, "ActiveStageInfo", ActiveStageInfo);
		EventManager.RemoveEventListener (null, "StageInfo-Play", StageInfoPlay);
		EventManager.RemoveEventListener (null, "StageInfoStart", StageInfoStart);
		EventManager.RemoveEventListener (null, "LikePressed", EventLikePressed);
		EventManager.RemoveEventListener (null, "ActiveStageInfoExtra", ActiveStageInfoExtra);

		EventManager.RemoveEventListener (null, "StageInfoExtraStart", StageInfoExtraStart);
		EventManager.RemoveEventListener (null, "StageInfoExtra-Play", StageInfoExtraPlay);
		EventManager.RemoveEventListener (null, "StageInfoExtra-Buy", StageInfoExtraBuy);
		EventManager.RemoveEventListener (null, "UIGameLoadFrontEnd", UIGameLoadFrontEnd);
		EventManager.RemoveEventListener (null, "CheckTestClear", EventCheckTestClear);
		EventManager.RemoveEventListener (null, "GoEnquete", EventGoEnquete);

		EventManager.RemoveEventListener (null, "ShowStageInfo", EventShowStageInfo);
		EventManager.RemoveEventListener (null, "FriendDataStart", EventFriendDataStart);

		EventManager.RemoveEventListener (null, "GoMainMenu", EventGoMainMenu);
		EventManager.RemoveEventListener (null, "PageBack", EventPageBack);
		EventManager.RemoveEventListener (null, "LeaveInitLoading", EventLeaveInitLoading);
		EventManager.RemoveEventListener (null, "NoLifeGoFarm", EventNoLifeGoFarm);

		EventManager.RemoveEventListener (null, "StoryOpen", LoadStoryOpenPanel);
		EventManager.RemoveEventListener (null, "StoryFinishPlay", EventStoryFinishPlay);
		EventManager.RemoveEventListener (null, "CheckEnergyBookUnlock", EventCheckEnergyBookUnlock);
		EventManager.RemoveEventListener (null, "CheckMenuItemUnlock", EventCheckMenuItemUnlock);
		EventManager.RemoveEventListener (null, "EventRevertStage", EventRevertStage);
		EventManager.RemoveEventListener (null, "UpdateMoneyLabel", EventUpdateMoneyLabel);
		EventManager.RemoveEventListener (null, "UpdatePlayerTotalStar", EventUpdatePlayerTotalStar);
		EventManager.RemoveEventListener (null, "AddEXP", EventAddEXP);
		EventManager.RemoveEventListener (null, "AddHints", EventAddItem);
		EventManager.RemoveEventListener (null, "AddArrows", EventAddItem);
		EventManager.RemoveEventListener (null, "AddSkipToken", EventAddItem);
		EventManager.RemoveEventListener (null, "ExtraStageTutorialStart", EventExtraStageTutorialStart);
		EventManager.RemoveEventListener (null, "ExtraStageTutorialEnd", EventExtraStageTutorialEnd);
		EventManager.RemoveEventListener (null, "OnExtraChapterEnter", EventOnExtraChapterEnter);
		EventManager.RemoveEventListener (null, "OnExtraChapterExit", EventOnExtraChapterExit);
		EventManager.RemoveEventListener (null, "ExtraDownloadStart", EventExtraDownloadStart);
		EventManager.RemoveEventListener (null, "ExtraDownloadBegin", EventExtraDownloadBegin);
	}

	/// <summary>
	/// Example: with sCurrChapterName "Chapter_02" the event is "LoadMapChapter_02Panel"; with an
	/// empty chapter it is "LoadMapPanel".
	/// </summary>
	private void SendLoadMapEvent ()
	{
		EventManager.Broadcast ("LoadMap" + sCurrChapterName + "Panel", this.gameObject, true, string.Empty);
		print ("LoadMap" + sCurrChapterName + "Panel");
	}
	
	private bool UIGameMap(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, params object[] paramEX)
	{
		SendLoadMapEvent ();
		return true;
	}

	private bool UIGameInitComplete (string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, params object[] paramEX)
	{
		initCount--;
		return true;
	}

	/// <summary>
	/// A paramBool of false is logged as a cancel for the stage last chosen through
	/// ActiveStageInfo.
	/// </summary>
	private bool EventShowStageInfo (string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, params object[] paramEX)
	{
		if (!paramBool) {
			APAnalytics.LogStageInfoCancel (currStageName);
		}
		return true;
	}
	
	private bool EventFriendDataStart (string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, params object[] paramEX)
	{
		return true;
	}
	
	/// <summary>
	/// Uses a synchronous LoadLevel instead of UIGameLoadLevel, so there is no UI lock and bLoading
	/// is not set. It does nothing if FrontEnd is already loaded.
	/// </summary>
	private bool UIGameLoadFrontEnd (string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, params object[] paramEX)
	{
		string FRONT_END = "FrontEnd";
		if (Application.loadedLevelName != FRONT_END)
			Application.LoadLevel (FRONT_END);
		return true;
	}

	/// <summary>
	/// Loading additively keeps the current scene alive under the chapter menu. LeaveChapterSelect
	/// pauses again, and both methods ignore their arguments.
	/// </summary>
	private void EnterChapterSelect (object a, object b)
	{
		Application.LoadLevelAdditive ("ChapterSelectMenu");
		Pause (false);
	}

	private void LeaveChapterSelect (object a, object b)
	{
		Pause (true);
	}

	/// <summary>
	/// The shared current stage. It is set by ActiveStageInfo, ActiveStageInfoExtra,
	/// EventRevertStage and EventNoLifeGoFarm, and read by the start, play and buy handlers, so
	/// those handlers act on whichever stage was set last.
	/// </summary>
	public string currStageName;
	/// <summary>
	/// The stage name comes from the source game object's name, then from a non-empty paramString;
	/// if neither is given, the previous name is kept. paramEX is passed through unchanged to
	/// LoadStageInfo.
	/// </summary>
	private bool ActiveStageInfo (string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, params object[] paramEX)
	{
		GameObject gobj = origSource as GameObject;
		if (gobj != null) {
			currStageName = gobj.name;
		} else if (paramString != null && paramString != string.Empty) { 
			currStageName = paramString;
		}
		APAnalytics.LogStageButton (currStageName);
		
		if (currStageName == "Stage01-01") {
			EventManager.Broadcast ("SendClickLog", this.gameObject, true, "Stage01-01");
		}
		
		EventManager.Broadcast ("LoadStageInfo", this.gameObject, true, string.Empty, paramEX);
		return true;
	}

	private bool ActiveStageInfoExtra (string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, params object[] paramEX)
	{
		// While the extra-stage tutorial runs, only requests with paramString "Tutorial" get
		// through; any other request returns false and leaves currStageName unchanged.
		if (m_isExtraStageTutorial && paramString != "Tutorial")
			return false;
			
		GameObject gobj = origSource as GameObject;
		if (gobj != null) {
			currStageName = gobj.name;
		} else if (paramString != string.Empty) { 
			currStageName = paramString;
		}
		APAnalytics.LogStageButton (currStageName);
		
		EventManager.Broadcast ("LoadStageInfoExtra", this.gameObject, true, string.Empty);
		return true;
	}

	/// <summary>
	/// Fills the stage-info panel for currStageName from saved data. Missing records count as 0.
	/// </summary>
	private bool StageInfoStart (string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, params object[] paramEX)
	{
		EventManager.Broadcast ("ShowStageInfo", this.gameObject, true, string.Empty);
	
		EventManager.Broadcast ("SetStageName_StageInfoPanel", origSource, true, currStageName, paramEX);
		
		int highScore = Convert.ToInt32 (SaveSlot.instance.GetData (SaveSlot.savetype.HIGH_SCORE, currStageName, 0));
		EventManager.Broadcast ("SetHighScore", origSource, true, highScore.ToString(), paramEX);

		int starFound = Convert.ToInt32 (SaveSlot.instance.GetData (SaveSlot.savetype.STARFOUND, currStageName, 0));
		// Lights one star sprite per star found. Example: starFound 2 sends SetStarSprite1 true,
		// SetStarSprite2 true and SetStarSprite3 false.
		for (int i = 1; i <= 3; i++) {
			EventManager.Broadcast ("SetStarSprite" + i, this.gameObject, i <= starFound);
		}
		
		int energyNeed;
		// Three or more stars unlock challenge mode. This shows the challenge button, reports the
		// challenge energy and trophy rank (rank 0 sends "SetTrophyRank0"), and switches the play
		// cost to the minimum energy. Otherwise the normal play energy is shown.
		if (starFound >= 3) {
			EventManager.Broadcast ("ActiveChallengeButton", this.gameObject, true);
			EventManager.Broadcast ("ActiveChallengeLock", this.gameObject, false);
			
			int energyChallenge = LevelInfoManager.instance.GetChallengeEnergy (currStageName);
			EventManager.Broadcast ("SetChallengeEnergy", this.gameObject, true, energyChallenge.ToString());
			
			int trophyRank = Convert.ToInt32(SaveSlot.instance.GetData (SaveSlot.savetype.CHALLENGE_GRADE, currStageName, 0));
			EventManager.Broadcast ("SetTrophyRank" + trophyRank.ToString(), this.gameObject, true);
			
			energyNeed = LevelInfoManager.instance.GetPlayEnergyMin (currStageName);
		} else {
			EventManager.Broadcast ("ActiveChallengeButton", this.gameObject, false);
			EventManager.Broadcast ("ActiveChallengeLock", this.gameObject, true);
			
			energyNeed = LevelInfoManager.instance.GetPlayEnergy (currStageName);
		}
				
		EventManager.Broadcast ("SetPlayEnergy", this.gameObject, true, energyNeed.ToString());
		DebugMenu.AddDebugMessage("loggedIn:" + FB.IsLoggedIn + " ||id:" + FB.UserId);
		
		return true;
	}

	/// <summary>
	/// Extra-stage variant of StageInfoStart. Difficulty and unlock cost come from the stage
	/// settings for GlobalValue.currExtraChapter, so that chapter must have been set through
	/// OnExtraChapterEnter.
	/// </summary>
	private bool StageInfoExtraStart (string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, params object[] paramEX)
	{
		EventManager.Broadcast ("SetStageName_StageInfoPanel", origSource, true, currStageName, paramEX);
		
		IDictionary stageCfg = SaveSlot.instance.GetStageSetting (GlobalValue.currExtraChapter, currStageName);
		
		int starFound = Convert.ToInt32 (SaveSlot.instance.GetData (SaveSlot.savetype.STARFOUND, currStageName, 0));
		for (int i = 1; i <= 3; i++) {
			EventManager.Broadcast ("SetStarSprite" + i, this.gameObject, i <= starFound);
		}
		
		int highScore = Convert.ToInt32 (SaveSlot.instance.GetData (SaveSlot.savetype.HIGH_SCORE, currStageName, 0));
		EventManager.Broadcast ("SetHighScore", origSource, true, highScore.ToString(), paramEX);
		
		int difficult = Convert.ToInt32(stageCfg["difficult"]);
		// Shows difficulty as five pips. Example: difficult 3 sends SetDifficulty1 to 3 as true
		// and SetDifficulty4 and 5 as false.
		for (int i = 1; i <= 5; i++) {
			EventManager.Broadcast ("SetDifficulty" + i.ToString(), this.gameObject, i <= difficult);
		}
		
		// A locked stage (UNLOCK 0) shows the buy button with its coin price. An unlocked one
		// shows play with an energy cost of 5.
		if (Convert.ToInt32(SaveSlot.instance.GetData (SaveSlot.savetype.UNLOCK, currStageName, 0)) == 0) {
			EventManager.Broadcast ("ShowExtraPlayButton", this.gameObject, false);
			EventManager.Broadcast ("ShowExtraBuyButton", this.gameObject, true);
			int unlockCoin = Convert.ToInt32(stageCfg["coin"]);
			EventManager.Broadcast ("SetUnlockMoneyNeed", this.gameObject, true, unlockCoin.ToString());
		} else {
			EventManager.Broadcast ("ShowExtraPlayButton", this.gameObject, true);
			EventManager.Broadcast ("ShowExtraBuyButton", this.gameObject, false);
			int energyNeed = 5; 
			EventManager.Broadcast ("SetPlayEnergy", this.gameObject, true, energyNeed.ToString());
		}

		return true;
	}

	/// <summary>
	/// paramBool selects challenge mode. Any non-empty paramString forces play with no energy
	/// charge; EventRevertStage uses this with "False". Energy is deducted by SubCurrEnergy only
	/// after TrySubCurrEnergy returns true.
	/// </summary>
	private bool StageInfoPlay (string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, params object[] paramEX)
	{
		GlobalValue.challengeFlag = paramBool;
		GlobalValue.extraStageFlag = false;
		bool forcePlay = !string.IsNullOrEmpty(paramString);
		
		if (GlobalValue.challengeFlag == true) {
			int energyNeed = LevelInfoManager.instance.GetChallengeEnergy (currStageName);
			if (forcePlay) {
				APAnalytics.LogStageInfoPlay (currStageName);
				EventManager.Broadcast ("UIGameLoadLevel", null, true, currStageName);
				EventManager.Broadcast ("DestroyStageInfoPanel", null, true, string.Empty);
			} else if (EnergyManager.TrySubCurrEnergy (energyNeed)) {
				EnergyManager.SubCurrEnergy (energyNeed);
				APAnalytics.LogStageInfoPlay (currStageName);
				EventManager.Broadcast ("UIGameLoadLevel", null, true, currStageName);
				EventManager.Broadcast ("DestroyStageInfoPanel", null, true, string.Empty);
			} else {
				// Which no-energy panel opens depends on the saved EnergyTutorial unlock flag: 0
				// opens the one without the energy book.
				if (Convert.ToInt32 (SaveSlot.instance.GetData (SaveSlot.savetype.UNLOCK, "EnergyTutorial", 0)) == 0) {
					EventManager.Broadcast ("LoadNoLifeWithoutBook", null, true);
				} else {
					EventManager.Broadcast ("LoadNoLifePanel", null, true);
				}
			}
		} else {
			// Unlike the challenge branch, the play is logged here before the energy check, so it
			// is logged even when energy runs out.
			APAnalytics.LogStageInfoPlay (currStageName);
		
			int starFound = Convert.ToInt32 (SaveSlot.instance.GetData (SaveSlot.savetype.STARFOUND, currStageName, 0));
			
			int energyNeed;
			// The stars-based cost matches what StageInfoStart showed: minimum play energy at
			// three stars, normal play energy below that.
			if (starFound >= 3) {
				energyNeed = LevelInfoManager.instance.GetPlayEnergyMin (currStageName);
			} else {
				energyNeed = LevelInfoManager.instance.GetPlayEnergy (currStageName);
			}
		
			if (forcePlay) {
				// The level and panel teardown happen here only when the EnterStory broadcast
				// returns false. Otherwise a later StoryFinishPlay event loads currStageName
				// through EventStoryFinishPlay.
				if (!EventManager.Broadcast ("EnterStory", this.gameObject, false)) {
					EventManager.Broadcast ("UIGameLoadLevel", null, true, currStageName);
					EventManager.Broadcast ("DestroyStageInfoPanel", null, true, string.Empty);
				}
			} else if (EnergyManager.TrySubCurrEnergy (energyNeed)) {
				EnergyManager.SubCurrEnergy (energyNeed);
				if (!EventManager.Broadcast ("EnterStory", this.gameObject, false)) {
					EventManager.Broadcast ("UIGameLoadLevel", null, true, currStageName);
					EventManager.Broadcast ("DestroyStageInfoPanel", null, true, string.Empty);
				}
			} else {
				if (Convert.ToInt32 (SaveSlot.instance.GetData (SaveSlot.savetype.UNLOCK, "EnergyTutorial", 0)) == 0) {
					EventManager.Broadcast ("LoadNoLifeWithoutBook", null, true);
				} else {
					EventManager.Broadcast ("LoadNoLifePanel", null, true);
				}
			}
		}
		return true;
	}

	private bool StageInfoExtraPlay (string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, params object[] paramEX)
	{
		// An open dialog blocks the request unless paramString is "False", which is the value
		// EventRevertStage sends.
		if (DialogSystem.AnyDialogExist () && paramString != "False")
			return false;
	
		GlobalValue.challengeFlag = false;
		GlobalValue.extraStageFlag = true;
		bool forcePlay = !string.IsNullOrEmpty(paramString);

		GlobalValue.currExtraStage = currStageName;
		// A forced play keeps the cost at 0. Both star branches currently give the same cost of 5.
		int energyNeed = 0;
		if (!forcePlay) {
			int starFound = Convert.ToInt32 (SaveSlot.instance.GetData (SaveSlot.savetype.STARFOUND, currStageName, 0));
			if (starFound >= 3) {
				energyNeed = 5;
			} else {
				energyNeed = 5;
			}
		}
	
		if (EnergyManager.TrySubCurrEnergy (energyNeed)) {
			EnergyManager.SubCurrEnergy (energyNeed);
				EventManager.Broadcast ("DestroyStageInfoExtraPanel", this.gameObject, true, string.Empty);
				EventManager.Broadcast ("DestroyExtraStageListPanel", this.gameObject, true, string.Empty);
				// Extra stages always load "ConstructScene"; the stage to build is passed through
				// GlobalValue.currExtraStage, set above.
				EventManager.Broadcast ("UIGameLoadLevel", null, true, "ConstructScene");
		} else {
			if (Convert.ToInt32 (SaveSlot.instance.GetData (SaveSlot.savetype.UNLOCK, "EnergyTutorial", 0)) == 0) {
				EventManager.Broadcast ("LoadNoLifeWithoutBook", null, true);
			} else {
				EventManager.Broadcast ("LoadNoLifePanel", null, true);
			}
		}
		return true;
	}

	/// <summary>
	/// Already-unlocked stages return at once unless paramString is "Force". MoneyMgr.Sub is the
	/// left operand of ||, so it is evaluated before the Force test, including on a forced unlock.
	/// </summary>
	private bool StageInfoExtraBuy (string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, params object[] paramEX)
	{
		IDictionary stageCfg = SaveSlot.instance.GetStageSetting (GlobalValue.currExtraChapter, currStageName);
		int unlockCoin = Convert.ToInt32(stageCfg["coin"]);
		
		if (Convert.ToInt32 (SaveSlot.instance.GetData (SaveSlot.savetype.UNLOCK, currStageName, 0)) != 0 && paramString != "Force")
			return true;

		if (MoneyMgr.Sub (unlockCoin.ToString (), MoneyType.STAGE) || paramString == "Force") {
			SaveSlot.instance.SaveData (SaveSlot.savetype.UNLOCK, 1, currStageName);
			EventManager.Broadcast ("UpdateStageButton" + currStageName, this.gameObject, true);
			EventManager.Broadcast ("UpdateBuyAllButton", this.gameObject, true);
			
			// One-shot listener: EventExtraBuyConfirm removes itself when the dialog raises
			// ExtraBuyConfirm, so each purchase adds exactly one.
			EventManager.AddEventListener (this.gameObject, "ExtraBuyConfirm", EventExtraBuyConfirm);
			DialogSystem.RequestDialog ("DialogOK", ConversationTextMapping.GetText ("PurshaseExtraStageSuccess"), "ExtraBuyConfirm", "ExtraBuyConfirm");
			
			MasterAudio.PlaySound ("Extra_Unlock");
		} else {
			EventManager.Broadcast ("DialogMoneyNotEnough", this.gameObject, true);
		}
		return true;
	}

	/// <summary>
	/// Switches the panel to its unlocked look once the success dialog is confirmed, using the same
	/// fixed energy cost of 5 as StageInfoExtraStart.
	/// </summary>
	private bool EventExtraBuyConfirm (string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, params object[] paramEX)
	{
		EventManager.Broadcast ("ShowExtraPlayButton", this.gameObject, true);
		EventManager.Broadcast ("ShowExtraBuyButton", this.gameObject, false);
		EventManager.RemoveEventListener (this.gameObject, "ExtraBuyConfirm", EventExtraBuyConfirm);
		
		int energyNeed = 5; 
		EventManager.Broadcast ("SetPlayEnergy", this.gameObject, true, energyNeed.ToString());
		return true;
	}

	private bool EventStoryFinishPlay (string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, params object[] paramEX)
	{
		EventManager.Broadcast ("UIGameLoadLevel", null, true, currStageName);
		return true;
	}

	/// <summary>
	/// The energy book button appears only after the saved EnergyTutorialStart unlock flag becomes
	/// non-zero.
	/// </summary>
	private bool EventCheckEnergyBookUnlock (string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, params object[] paramEX)
	{
		if (Convert.ToInt32 (SaveSlot.instance.GetData (SaveSlot.savetype.UNLOCK, "EnergyTutorialStart", 0)) == 0) {
			EventManager.Broadcast ("ShowEnergyBookButton", this.gameObject, false);
		} else {
			EventManager.Broadcast ("ShowEnergyBookButton", this.gameObject, true);
			EnergySprite.UpdateEnergySpriteText ();
		}
		
		return true;
	}

	private bool EventCheckMenuItemUnlock (string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, params object[] paramEX)
	{
		// A non-zero result for Chapter_02 reveals both the extra-stage and avatar-store buttons;
		// otherwise both stay hidden.
		bool extraStageUnlocked = (CheckUnlock.instance.Chapter ("Chapter_02") != 0);
		if (extraStageUnlocked) {
			EventManager.Broadcast ("ShowExtraStageButton", this.gameObject, true);

			// The new-content mark shows when the NewExtraStage count is exactly 1 or the
			// extra-stage screen has never been entered.
			if (Convert.ToInt32 (SaveSlot.instance.GetData (SaveSlot.savetype.NUMBER_OF_ITEMS, "NewExtraStage", 0)) == 1 ||
			    Convert.ToInt32 (SaveSlot.instance.GetData (SaveSlot.savetype.UNLOCK, "EnteredExtraStage", 0)) == 0) {
				EventManager.Broadcast ("ShowExtraStageMark", this.gameObject, true);
			} else {
				EventManager.Broadcast ("ShowExtraStageMark", this.gameObject, false);
			}
			
			
				EventManager.Broadcast ("ShowAvatarStoreButton", this.gameObject, true);
				// The avatar mark shows whenever the saved item count differs from
				// AvatarStoreSystem.AvatarItemAmount, in either direction.
				if (Convert.ToInt32 (SaveSlot.instance.GetData (SaveSlot.savetype.NUMBER_OF_ITEMS, "AvatarItemAmount", 0)) != AvatarStoreSystem.AvatarItemAmount) {
					EventManager.Broadcast ("ShowAvatarStoreMark", this.gameObject, true);
				} else {
					EventManager.Broadcast ("ShowAvatarStoreMark", this.gameObject, false);
				}
			
		} else {
			EventManager.Broadcast ("ShowExtraStageButton", this.gameObject, false);
			EventManager.Broadcast ("ShowAvatarStoreButton", this.gameObject, false);
		}
		return true;
	}

	private bool EventCheckTestClear (string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, params object[] paramEX)
	{
		// Resets the UnlockStageClear preference to 0 only when it is exactly 1.
		if (PlayerPrefs.GetInt ("UnlockStageClear") == 1) {
			PlayerPrefs.SetInt ("UnlockStageClear", default(int));
		}
		print ("Stage Checked");
		
		return true;
	}

	private bool EventLikePressed (string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, params object[] paramEX)
	{
		APAnalytics.LogLevelLike (Application.loadedLevelName);
		print ("Player Like " + Application.loadedLevelName);
		return true;
	}

	private bool EventGoEnquete (string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, params object[] paramEX)
	{
		// Prefers the server session's current level and falls back to currStageName when that is
		// null or empty, then logs the survey visit and opens the survey page.
		string level_name = ServerSessionMgr.GetPlayerCurrentLevel ();
		if (level_name == null || level_name == string.Empty) {
			level_name = currStageName;
		}
		APAnalytics.LogEnterSurvey (level_name);
		Application.OpenURL ("https://survey.example/forms/enquete/viewform");
		return true;
	}

	private bool EventLeaveInitLoading (string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, params object[] paramEX)
	{
		if (Application.loadedLevelName != m_firstInitScene)
			EventManager.Broadcast ("DestroyInitLoadingPanel", this.gameObject, true, string.Empty);
		return true;
	}

	/// <summary>
	/// Loads the main menu only when no loading screen is up and the menu is not already loaded.
	/// goMapFlag is set before the load request.
	/// </summary>
	private bool EventGoMainMenu (string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, params object[] paramEX)
	{
		if (origSource != null) {
			DebugMenu.AddDebugMessage ( "GoMainMenu By:" + origSource.name);
		} else {
			DebugMenu.AddDebugMessage ( "GoMainMenu By null");
		}
			
		if (UISystem.GetObject ("LoadingScreenPanel") == null && Application.loadedLevelName != m_mainMenuScene) {
			GlobalValue.goMapFlag = true;
			EventManager.Broadcast ("UIGameLoadLevel", null, true, m_mainMenuScene);
		}
		return true;
	}

	/// <summary>
	/// Does nothing on the main menu. Elsewhere it returns to the menu, resets the "Game" time
	/// scale to 1 and deletes the CURRENT_PLAYING_STAGE2 data that EventRevertStage reads.
	/// </summary>
	private bool EventPageBack (string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, params object[] paramEX)
	{
		if (Application.loadedLevelName != m_mainMenuScene) {
			if (origSource != null) {
				DebugMenu.AddDebugMessage ("PageBack By:" + origSource.name);
			} else {
				DebugMenu.AddDebugMessage ("PageBack By null");
			}

			GlobalValue.goMapFlag = true;
			EventManager.Broadcast ("UIGameLoadLevel", null, true, m_mainMenuScene);
			TimeManager.SetTimeScale ("Game", 1f);
			
			SaveSlot.instance.DelData (SaveSlot.savetype.CURRENT_PLAYING_STAGE2, null);
		}
		return true;
	}

	private bool EventNoLifeGoFarm (string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, params object[] paramEX)
	{
		// Overwrites currStageName with the loaded scene name. On the menu this is the menu scene,
		// which selects the first branch.
		currStageName = Application.loadedLevelName;
		
		// On the menu the energy book opens directly. Elsewhere noLifeGoFarmFlag is set and the
		// menu is loaded. The UISystemLocker release below runs in both cases.
		if (currStageName == m_mainMenuScene) {
			EventManager.Broadcast ("DestroyStageInfoPanel", this.gameObject, true, string.Empty);
			EventManager.Broadcast ("DestroyStageInfoExtraPanel", this.gameObject, true, string.Empty);
			EventManager.Broadcast ("GoEnergyBook", this.gameObject, true, string.Empty);
		} else {
			EventManager.Broadcast ("DestroyStageInfoPanel", this.gameObject, true, string.Empty);
			EventManager.Broadcast ("DestroyStageInfoExtraPanel", this.gameObject, true, string.Empty);
			
			GlobalValue.noLifeGoFarmFlag = true;
			EventManager.Broadcast ("UIGameLoadLevel", null, true, m_mainMenuScene);
		}
		
		EventManager.Broadcast ("UISystemLocker", this.gameObject, false);
		
		return true;
	}

	private bool LoadStoryOpenPanel (string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, params object[] paramEX)
	{
		EventManager.Broadcast ("LoadStoryOpen", this.gameObject, true, string.Empty, paramEX);
		return true;
	}

	private bool EventUpdateMoneyLabel (string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, params object[] paramEX)
	{
		MoneyMgr.UpdateMoney ();
		return true;
	}

	private bool EventUpdatePlayerTotalStar (string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, params object[] paramEX)
	{
		// Skipped when no LevelInfoManager instance exists.
		if (LevelInfoManager.instance != null) {
			int totalStar = LevelInfoManager.instance.GetPlayerTotalStar ();
			EventManager.Broadcast ("SetPlayerTotalStar", this.gameObject, true, totalStar.ToString ());
		}
		
		return true;
	}

	private bool EventAddEXP (string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, params object[] paramEX)
	{
		// The level is derived from the total high score. It is saved and announced only when it
		// exceeds the stored LEVEL, which defaults to 1. Example: stored 3 and computed 4 saves 4
		// and opens the level-up message; computed 3 does nothing.
		int level = EXPInfoManager.instance.GetEXPLevel (Convert.ToInt32 (SaveSlot.instance.GetData (SaveSlot.savetype.TOTAL_HIGH_SCORE, null, 0)));
		if (level > Convert.ToInt32 (SaveSlot.instance.GetData (SaveSlot.savetype.LEVEL, string.Empty, 1))) {
			SaveSlot.instance.SaveData (SaveSlot.savetype.LEVEL, level);
			EventManager.Broadcast ("OpenLevelUpMsg", this.gameObject, true);
		}
		return true;
	}

	/// <summary>
	/// AddHints, AddArrows and AddSkipToken add paramString (empty counts as one) to their count.
	/// </summary>
	private bool EventAddItem (string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, params object[] paramEX)
	{
		// Any eventID other than AddHints or AddArrows falls through to the skip-token counter.
		// Example: AddArrows with paramString "3" and a stored 2 saves 5. A non-numeric
		// paramString makes Convert.ToInt32 throw.
		SaveSlot.savetype type = eventID == "AddHints" ? SaveSlot.savetype.HINT_COUNT : eventID == "AddArrows" ? SaveSlot.savetype.ARROW_COUNT : SaveSlot.savetype.SKIPTOKEN_COUNT;
		int count = string.IsNullOrEmpty (paramString) ? 1 : Convert.ToInt32 (paramString);
		SaveSlot.instance.SaveData (type, Convert.ToInt32 (SaveSlot.instance.GetData (type, null, 0)) + count);
		return true;
	}

	/// <summary>
	/// Set and cleared by the tutorial start and end events, and checked by ActiveStageInfoExtra.
	/// BackButtonPressed reads MainMenuSystem.m_isExtraStageTutorial instead.
	/// </summary>
	private bool m_isExtraStageTutorial = false;

	private bool EventExtraStageTutorialStart (string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, params object[] paramEX)
	{
		m_isExtraStageTutorial = true;
		return true;
	}

	private bool EventExtraStageTutorialEnd (string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, params object[] paramEX)
	{
		m_isExtraStageTutorial = false;
		EventManager.Broadcast ("LockExtraChapterList", this.gameObject, false);
		return true;
	}

	private bool EventExtraDownloadStart (string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, params object[] paramEX)
	{
		EventManager.Broadcast ("SetLoadingText", this, true, ConversationTextMapping.GetText ("ExtraCheck"));
		// Raises ExtraDownloadBegin, which this class handles itself. It passes null and
		// Vector2.one/2, which is (0.5, 0.5), as extra parameters.
		EventManager.Broadcast ("ExtraDownloadBegin", this, true, string.Empty, null, Vector2.one/2);
		return true;
	}
	
	private bool EventExtraDownloadBegin (string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, params object[] paramEX)
	{
		// Without a network connection, an OK dialog is shown whose event is
		// DestroyExtraLoadingPanel.
		if (ServerSessionMgr.CheckNetWork ()) {
			ServerSessionMgr.GetLevelList ();
		} else {
			DialogSystem.RequestDialog ("DialogOK", ConversationTextMapping.GetText ("NoServerConnection"), "DestroyExtraLoadingPanel", string.Empty);
		}

		return true;
	}

	private bool EventOnExtraChapterEnter (string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, params object[] paramEX)
	{
		// Sets the chapter that StageInfoExtraStart and StageInfoExtraBuy look up stage settings
		// in. Exiting resets it to empty.
		GlobalValue.currExtraChapter = paramString;
		return true;
	}
	
	private bool EventOnExtraChapterExit (string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, params object[] paramEX)
	{
		GlobalValue.currExtraChapter = string.Empty;
		return true;
	}

	private bool EventRevertStage (string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, params object[] paramEX)
	{
		// A paramString of "0" or empty means no stage to restore, and the method returns false.
		// Otherwise both mode flags are cleared before the saved ones are applied.
		if (paramString != "0" && !string.IsNullOrEmpty (paramString)) {
			GlobalValue.extraStageFlag = false;
			GlobalValue.challengeFlag = false;
			currStageName = paramString;
			
			string extraFlag = SaveSlot.instance.GetData (SaveSlot.savetype.CURRENT_PLAYING_STAGE2, "ExtraStageFlag", 0).ToString ();
			string chalFlag = SaveSlot.instance.GetData (SaveSlot.savetype.CURRENT_PLAYING_STAGE2, "ChallengeFlag", 0).ToString ();
			
			// The extra flag wins when it is neither "0" nor "False", and is parsed with
			// bool.Parse (e.g. "True"). The challenge flag is read only otherwise, and "False"
			// parses to false.
			if (extraFlag != "0" && extraFlag != "False") {
				GlobalValue.extraStageFlag = bool.Parse (extraFlag);
			} else if (chalFlag != "0" ) {
				GlobalValue.challengeFlag = bool.Parse (chalFlag);
			}
			
			// The play is replayed with paramString "False". This is non-empty, so no energy is
			// charged, and it also passes StageInfoExtraPlay's dialog check. An extra stage is
			// replayed only when its chapter is found.
			if (GlobalValue.extraStageFlag) {
				GlobalValue.currExtraChapter = SaveSlot.instance.FindExtraStageInChapter (currStageName);
				if (GlobalValue.currExtraChapter != string.Empty)
					EventManager.Broadcast ("StageInfoExtra-Play", null, false, "False");
			} else {
				EventManager.Broadcast ("StageInfo-Play", null, GlobalValue.challengeFlag, "False");
			}

			EventManager.Broadcast ("LoadEnergyBarPanel", this, true, string.Empty);
			EventManager.Broadcast ("ShowEnergyBar", this, false, string.Empty);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Broadcasts pauseEvent with setPause as paramBool and a null string.
	/// </summary>
	private void Pause (bool setPause)
	{
		if (pauseEvent != null) {
			EventManager.Broadcast (pauseEvent, this.gameObject, setPause, null);
		}
	}

	private void Lock (bool setLock)
	{
		if (uiLockEvent != null) {
			EventManager.Broadcast (uiLockEvent, this.gameObject, setLock, null);
		}
	}

	/// <summary>
	/// The target comes from the source object's name, then from a non-empty paramString. Starting
	/// the coroutine by name means StopCoroutine("LoadLevelAsync") can stop it.
	/// </summary>
	private bool OnLoadLevel (string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, params object[] paramEX)
	{
		// lock UI when load level
		Lock (true);

		GameObject gobj = origSource as GameObject;
		if (gobj != null) {
			StartCoroutine ("LoadLevelAsync", gobj.name);
		} else if ( paramString != null && paramString != string.Empty ) {
			StartCoroutine ("LoadLevelAsync", paramString);
		}
		return true;
	}

	/// <summary>
	/// Runs on this persistent object, so it continues across the scene change it starts. bLoading
	/// is cleared only after the post-load broadcasts.
	/// </summary>
	private IEnumerator LoadLevelAsync (string stageName)
	{
		bLoading = true;
		bool bUseLoadScreen = useLoadingScreen;
		
		if (Application.loadedLevelName == "main")
			bUseLoadScreen = false;
		
		if (bUseLoadScreen) {
			// Reset to false before showing the load screen, so a stale true from an earlier load
			// cannot skip the wait that follows.
			APLoadScreen.isLoading = false;
		
			EventManager.Broadcast("LoadLoadScreenPanel", this, true, stageName);
			
			// Waits one frame at a time until APLoadScreen.isLoading becomes true.
			while (!APLoadScreen.isLoading) {
				yield return 0;
			}
		}
		
		AsyncOperation async = Application.LoadLevelAsync (stageName);
		// A null operation skips the wait, and the method goes straight to the unlock and cleanup
		// steps.
		if (async != null) {
			while (!async.isDone) {
				yield return 0;
			}
		}
		
		if (bUseLoadScreen) {
			EventManager.Broadcast ("LoadScreen.Close", this, true, stageName);
		}

		// The unlock and cleanup come after the load finishes. Clearing bLoading last is what
		// releases the LoadMainMenu wait loop.
		Lock (false);
		EventManager.Broadcast ("ForceActivateOptionItem", this.gameObject, false);
		
		EventManager.Broadcast ("DestroyStoryPanel", this, true, string.Empty);
		bLoading = false;
	}

	private bool neverSleep = false;

	/// <summary>
	/// Keeps the screen awake only while a PuzzleGameF instance is in its Place state.
	/// Screen.sleepTimeout is written only when the wanted setting changes, not every frame.
	/// </summary>
	private void UpdateSleepTime ()
	{
		bool doIHaveToNeverSleep = false;

		if (PuzzleGameF.Instance != null && PuzzleGameF.Instance.currState == PuzzleGameF.GameState.Place) {
			doIHaveToNeverSleep = true;
		}
				
		if (doIHaveToNeverSleep != neverSleep) {
			if (doIHaveToNeverSleep) {
				Screen.sleepTimeout = SleepTimeout.NeverSleep;
			} else {
				Screen.sleepTimeout = SleepTimeout.SystemSetting;
			}
			neverSleep = doIHaveToNeverSleep;
		}
	}

	/// <summary>
	/// Order each frame: sleep setting, the init trigger, state changes, then the back key.
	/// </summary>
	private void Update ()
	{
		UpdateSleepTime();
	
		currTime = Time.realtimeSinceStartup;
		
		// Init starts once all init completions have arrived or the time limit has passed; bInit
		// keeps it to a single run.
		if (!bInit) {
			if (initCount <= 0) {
				Init ();
			} else if (currTime > forceInitTime) {
				Init ();
			}
		}
		
		
		// m_ResetState forces SetState even when the next state equals the current one. Otherwise
		// SetState runs only on a change.
		if (m_ResetState) {
			SetState (m_NextState);
			m_ResetState = false;
		}

		if (m_NextState != currState) {
			SetState (m_NextState);
		}

		UpdateState ();
		
		// back button
		if (Input.GetKeyDown (KeyCode.Escape)) {
			BackButtonPressed ();		
		}
	}

	/// <summary>
	/// Handles one step per press, in three tiers. Open dialogs are closed first and end the press.
	/// Otherwise the first matching overlay panel is closed. Only when none is open does the press
	/// reach the puzzle game or PageBack.
	/// </summary>
	void BackButtonPressed ()
	{
		// don't allow key control buy event
		if (PurchaseManager.IsBuying())
			return;
		
		// see if we have to ignore other operation
		if (DialogSystem.AnyDialogExist ()) {
			// Only the first matching dialog panel in this chain is handled. The press still ends
			// after the chain even if none matched.
			if (UISystem.GetObject ("DialogPanel-YesNo 1") != null) {
				EventManager.Broadcast ("CloseDialogYesNo", this.gameObject, false);
				EventManager.Broadcast ("DialogYesNo-No", this.gameObject, true);
			} else if (UISystem.GetObject ("DialogPanel-OK") != null) {
				EventManager.Broadcast ("CloseDialogOK", this.gameObject, true);
			} else if (UISystem.GetObject ("LvUpPanel") != null) {
				EventManager.Broadcast ("LevelUpConfirm", this.gameObject, true);
				EventManager.Broadcast ("DestroyLvUpPanel", this.gameObject, false);
			} else if (UISystem.GetObject ("DialogConversationPanel") != null) {
				EventManager.Broadcast ("CloseDialogYesNo", this.gameObject, true);
				EventManager.Broadcast ("SkipConversation", this.gameObject, true);
			} else if (UISystem.GetObject ("ServerPostPanel_News") != null) {
				EventManager.Broadcast ("CloseAnnouncement", this.gameObject, true);
				EventManager.Broadcast ("DestroyServerAnnouncement", this.gameObject, false);
			} else if (UISystem.GetObject ("DialogPanel-Facebook") != null) {
				EventManager.Broadcast ("CloseDialogYesNo", this.gameObject, false);
				EventManager.Broadcast ("FBDialogYesNo-No", this.gameObject, true);
			}
			return;
		}
			
		// see if we have to back to main menu
		bool forceBreak = true;

		if (UISystem.GetObject ("GetEnergyPanel") != null) {
			EventManager.Broadcast ("DestroyGetEnergy", this.gameObject, false);
		} else if (UISystem.GetObject ("GetCoinPanel") != null) {
			EventManager.Broadcast ("DestroyGetCoin", this.gameObject, false);
		} else if (UISystem.GetObject ("DialogPanel-Facebook") != null) {
			EventManager.Broadcast ("CloseDialogYesNo", this.gameObject, false);
			EventManager.Broadcast ("FBDialogYesNo-No", this.gameObject, true);
		} else if (UISystem.GetObject ("DialogPanel-Option") != null) {
			EventManager.Broadcast ("CloseDialogPanel_Setting", this.gameObject, true);
		} else if (UISystem.GetObject ("NoEnergyPanel") != null) {
			EventManager.Broadcast ("NoLifeReturn-temp", this.gameObject, false);
			EventManager.Broadcast ("DestroyNoLifePanel", this.gameObject, false);
		} else if (UISystem.GetObject ("StageInfoPanel2") != null) {
			EventManager.Broadcast ("UISystemLocker", this.gameObject, false);
			EventManager.Broadcast ("GoMainMenu", this.gameObject, false);
			EventManager.Broadcast ("MainMenuLocker", this.gameObject, false);
			EventManager.Broadcast ("DestroyStageInfoPanel", this.gameObject, true);
		} else if (UISystem.GetObject ("StageInfoPanel_ExtraStage") != null) {
			// While the main menu's extra-stage tutorial runs, this panel ignores the back key.
			if (!MainMenuSystem.m_isExtraStageTutorial) {
				EventManager.Broadcast ("UISystemLocker", this.gameObject, false);
				EventManager.Broadcast ("GoMainMenu", this.gameObject, false);
				EventManager.Broadcast ("MainMenuLocker", this.gameObject, false);
				EventManager.Broadcast ("DestroyStageInfoExtraPanel", this.gameObject, true);
			}
		} else if (UISystem.GetObject ("ChapterUnlockPanel") != null) {
			EventManager.Broadcast ("MainMenuLocker", this.gameObject, false);
			EventManager.Broadcast ("DestroyChapterUnlock", this.gameObject, false);
		} else if (UISystem.GetObject ("EnterStoryPanel") != null) {
			EventManager.Broadcast ("SwitchStoryToPlay", this.gameObject, false);
			EventManager.Broadcast ("DisableStorySkipButton", this.gameObject, true);
		} else if (UISystem.GetObject ("MsgPanel") != null) {
			EventManager.Broadcast ("CloseFBMsgPanel", this.gameObject, true);
			EventManager.Broadcast ("MainMenuLocker", this.gameObject, false);
			EventManager.Broadcast ("UIGameLocker", this.gameObject, false);
		} else if (UISystem.GetObject ("PhotoSharePanel") != null) {
			EventManager.Broadcast ("PhotoShareCancel", this.gameObject, false);
		} else {
			forceBreak = false;
		}
		

		if (forceBreak) {
			return;
		}
		
		
		// see if we have to play game
		if (PuzzleGameF.Instance != null) {
			EventManager.Broadcast ("BackButtonPressed", this.gameObject, true);
		} else {
			EventManager.Broadcast ("PageBack", this.gameObject, true);
			
			if (UISystem.GetObject ("ComingSoonPanel") != null) {
				EventManager.Broadcast ("UISystemLocker", this.gameObject, false);
				EventManager.Broadcast ("MainMenuLocker", this.gameObject, false);
				EventManager.Broadcast ("DestroyLockChapterPanel", this.gameObject, true);
			} else if (UISystem.GetObject ("LockChapterPanel") != null) {
				EventManager.Broadcast ("UISystemLocker", this.gameObject, false);
				EventManager.Broadcast ("MainMenuLocker", this.gameObject, false);
				EventManager.Broadcast ("DestroyLockChapterPanel", this.gameObject, true);
			}
		}
	}

	// FSM
	public enum UIState {
		/// <summary>
		/// currState and m_NextState both start at PRESS_START, the first member.
		/// </summary>
		PRESS_START,
		MAIN_MENU,
		GAME_PLAY,
	}

	private UIState currState;
	public UIState m_NextState;
	/// <summary>
	/// Public, so it can be set from outside; Update reapplies m_NextState once and then clears
	/// this flag.
	/// </summary>
	public bool m_ResetState;
	
	private void UpdateState ()
	{
		switch (currState) {
		case UIState.PRESS_START:
			break;
		}
	}

	/// <summary>
	/// CanEnterState accepts all three members. Both LeaveState and EnterState receive nextState.
	/// Writing m_NextState back stops Update from triggering the same change again.
	/// </summary>
	private void SetState (UIState nextState)
	{
		if (CanEnterState (nextState)) {
			LeaveState (nextState);
			EnterState (nextState);
	
			currState = nextState;

			m_NextState = currState;
		}
	}
	
	private bool CanEnterState (UIState nextState)
	{
		switch (nextState) {
		case UIState.PRESS_START:
			break;
		case UIState.MAIN_MENU:
			
			break;
		case UIState.GAME_PLAY:

			break;
		// Reached only for values outside the three named members, such as an integer cast to
		// UIState.
		default:
			return false;
		}
		return true;
	}

	private void EnterState (UIState nextState)
	{
		switch (nextState) {
		case UIState.PRESS_START:

			break;
		case UIState.MAIN_MENU:
			
			break;
		case UIState.GAME_PLAY:
		
			break;
		}
	}

	private void LeaveState (UIState nextState)
	{
		switch (nextState) {
		case UIState.PRESS_START:
			break;
		case UIState.MAIN_MENU:

			break;
		case UIState.GAME_PLAY:

			break;
		}
	}
}
