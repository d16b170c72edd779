/*
 * Drives a main-menu state machine that flies the main camera between anchor transforms and a row
 * of chapter books laid out along the x axis. Start picks the first state from GlobalValue flags
 * and saved progress. SetState tears down the current state's panels and sets a camera target.
 * UpdateState then interpolates the camera along m_camTransCurve and calls FinishTranslate on
 * arrival, which broadcasts the new state's UI event and releases the menu lock. Update runs
 * UpdateState and then UpdateBook every frame. EventManager listeners registered in Start handle
 * navigation, chapter unlocking, tutorials and the back button, and they share the static
 * m_currLookChapter index with other code.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Facebook;
using fastJSON;
using Telmeno;
using System;



public class MainMenuSystem : MonoBehaviour
{
	/// <summary>
	/// Length in seconds of an ordinary camera transition; UpdateChapterMenu also uses it as the
	/// length of the snap-back after a drag.
	/// </summary>
	public float m_changeStateTaketime = 0.5f;
	/// <summary>
	/// Seconds after UnlockChapter before UpdateState starts broadcasting JumpIntoBookEnd.
	/// </summary>
	const float m_unlockChapTaketime = 8.0f;
	
	public Transform m_mainCamera;
	public Transform m_avatarCamera;

	/// <summary>
	/// Anchor cameras whose position, rotation and field of view are copied as transition targets;
	/// the title and chapter anchors get their x rewritten to m_currLookChapter * m_bookDistance so
	/// they face the current book.
	/// </summary>
	public Transform m_cameraTitleScreen;
	public Transform m_cameraChapterSelect;
	public Transform m_cameraMapSelect;
	public Transform m_cameraEnergyBook;
	
	/// <summary>
	/// Prefabs that SetState instantiates into m_currSystemManager when entering the energy book or
	/// the avatar store.
	/// </summary>
	public GameObject m_systemEnergyBook;
	public GameObject m_systemAvatarStore;
	/// <summary>
	/// Its name indexes each book's Animation; playing it forward from 0 opens a book, and playing
	/// it backward from its length closes one.
	/// </summary>
	public AnimationClip m_animBookOpen;
	
	public AnimationCurve m_camTransCurve;
	/// <summary>
	/// Index i is chapter i + 1, and Start places book i at x = i * m_bookDistance; tap handling
	/// treats the last element as a coming-soon slot rather than a playable chapter.
	/// </summary>
	public GameObject[] m_chapterBook;
	
	enum MainMenuState
	{
		None = 0,
		TitleScreen,
		ChapterSelect,
		MapSelect,
		EnergyBook,
		ExtraStage,
		AvatarStore
	}

	/// <summary>
	/// SetState copies m_currState here during teardown; PageBack uses it to return from the energy
	/// book and the avatar store, and Start overwrites it after entering the energy book.
	/// </summary>
	MainMenuState m_prevState = MainMenuState.None;
	MainMenuState m_currState = MainMenuState.None;
	
	/// <summary>
	/// Holds at most one live system instance, because SetState destroys the previous one before
	/// instantiating; FinishTranslate destroys it once the menu settles in a state other than
	/// EnergyBook or AvatarStore.
	/// </summary>
	GameObject m_currSystemManager = null;
	
	/// <summary>
	/// Seconds since the current camera flight started; UpdateState divides it by
	/// m_translateTaketime to get the curve phase.
	/// </summary>
	float m_stateTimer = 0.0f;
	
	/// <summary>
	/// Start and target camera poses for the flight in progress; the prev values are captured from
	/// the main camera when a flight begins.
	/// </summary>
	bool m_bTranslating = false;
	float m_translateTaketime = 0.0f;
	Vector3 m_prevCameraPos;
	Quaternion m_prevCameraRot;
	float m_prevCameraFoV;
	Vector3 m_targetCameraPos;
	Quaternion m_targetCameraRot;
	float m_targetCameraFoV;
	
	/// <summary>
	/// World-space x spacing between books; it is used both for layout and for turning an x
	/// position back into a book index.
	/// </summary>
	public float m_bookDistance = 5.0f;
	int m_prevLookChapter = -1;
	/// <summary>
	/// Static, so it keeps its value across scene loads and can be set from outside through
	/// SetCurrentChapter; -1 means no chapter has been chosen yet.
	/// </summary>
	public static int m_currLookChapter = -1;
	bool m_chapterDragging = false;
	/// <summary>
	/// Snap-back after a drag: m_fixChapterFrom is where the camera was released, and the timer
	/// runs up to m_changeStateTaketime.
	/// </summary>
	float m_cameraFixTimer = 0.0f;
	Vector3 m_fixChapterFrom;
	bool m_fixChapterCamera = false;
	
	/// <summary>
	/// The drag anchor: the hit point on the drag collider and the main camera position when the
	/// touch began; camera x is moved by the finger's offset from that point.
	/// </summary>
	Vector3 m_dragBeginTouchPos;
	Vector3 m_dragBeginCameraPos;
	public Collider m_chapterDragCollider;
	
	/// <summary>
	/// Set once the finger has moved more than 0.5 world units from the touch start, so that
	/// release counts as a scroll and not a tap on a book.
	/// </summary>
	bool m_clickDisable = false;
	
	public float m_bookScaleTaketime = 0.5f;
	public Vector3 m_bookScaleSize = new Vector3( 1.2f, 1.2f, 1.2f );
	/// <summary>
	/// Per-book timer that grows toward m_bookScaleTaketime for the looked-at book and shrinks
	/// toward 0 for the others; timer / taketime drives the scale lerp.
	/// </summary>
	float[] m_bookScaleTimer;
	
	/// <summary>
	/// Mirrors the last MainMenuLocker broadcast; while true, touches and the back button are
	/// ignored.
	/// </summary>
	bool m_lockControl = false;
	
	/// <summary>
	/// Static tutorial flags; CheckBackButtonLock reads all three, and m_isEnergyTutorial also
	/// stops FinishTranslate from releasing the menu lock.
	/// </summary>
	public static bool m_isEnergyTutorial = false;
	public static bool m_isAvatarTutorial = false;
	
	public static bool m_isExtraStageTutorial = false;
	
	/// <summary>
	/// Polling interval in seconds for the extra-chapter check; the index stays -1 until
	/// TimerManager registers a timer.
	/// </summary>
	private float m_checkExtraChapterTimer = 120f;
	private int m_checkExtraChapterTimerIndex = -1;
	
	// Use this for initialization
	void Start () 
	{
		// Runs first so that on a first launch the default PLAYER_POSITION exists before the
		// chapter lookup below reads it.
		InitSaveData();
		
		// Fallback lookups when the references were not assigned in the inspector; the avatar
		// camera starts disabled and only AvatarStore enables it.
		if( m_mainCamera == null )
		{
			m_mainCamera = GameObject.FindGameObjectWithTag( "MainCamera" ).transform;
		}
		
		if( m_avatarCamera == null )
		{
			m_avatarCamera = GameObject.Find( "PIPAvatarCamera" ).transform;
			m_avatarCamera.camera.enabled = false;
		}
		
		RegisterEvent( true );
		
		if( m_chapterBook != null )
		{
			// Only x is changed, so books keep their authored y and z; with m_bookDistance 5, book
			// 2 sits at x = 10.
			for( int i = 0; i < m_chapterBook.Length; ++i )
			{
				Vector3 bookPos = m_chapterBook[ i ].transform.position;
				bookPos.x = i * m_bookDistance;
				m_chapterBook[ i ].transform.position = bookPos;
			}
			
			// Book 0 starts fully enlarged; every Start branch below then calls UpdateBook(true),
			// which snaps the real current book to full size and all others to 1.
			m_bookScaleTimer = new float[ m_chapterBook.Length ];
			m_bookScaleTimer[ 0 ] = m_bookScaleTaketime;
			m_chapterBook[ 0 ].transform.localScale = m_bookScaleSize;
			
			for( int i = 1; i < m_chapterBook.Length; ++i )
			{
				m_bookScaleTimer[ i ] = 0.0f;
			}
		}
		
		// defrost coins
		if( SaveSlot.instance != null )
		{
			// Takes back the 200 coins granted by EventExtraTutorialGetCoin when the grant flag is
			// 1 but the tutorial end was never recorded, and clears the flag so the grant can
			// happen again.
			if( Convert.ToInt32( SaveSlot.instance.GetData( SaveSlot.savetype.UNLOCK, "ExtraTutorialGetCoin", 0 ) ) == 1 
			&& Convert.ToInt32( SaveSlot.instance.GetData( SaveSlot.savetype.UNLOCK, "ExtraTutorialGetCoinEnd", 0 ) ) == 0 )
			{
				SaveSlot.instance.SaveData( SaveSlot.savetype.UNLOCK, 0, "ExtraTutorialGetCoin" );
				MoneyMgr.Sub( "200", MoneyType.SYSTEM );
			}
			
			// This key stores an amount, not just a flag: if it is nonzero while the avatar store
			// tutorial is unfinished, that amount is subtracted and the key is reset to 0.
			if( Convert.ToInt32( SaveSlot.instance.GetData( SaveSlot.savetype.UNLOCK, "AvatarStoreSystemTutorialGetCoin", 0 ) ) != 0 
			&& Convert.ToInt32( SaveSlot.instance.GetData( SaveSlot.savetype.UNLOCK, "AvatarStoreSystemTutorial", 0 ) ) == 0 )
			{
				string val = SaveSlot.instance.GetData( SaveSlot.savetype.UNLOCK, "AvatarStoreSystemTutorialGetCoin", 0 ).ToString();
				SaveSlot.instance.SaveData( SaveSlot.savetype.UNLOCK, 0, "AvatarStoreSystemTutorialGetCoin" );
				MoneyMgr.Sub( val, MoneyType.SYSTEM );
			}
		}
		
		// Branches are checked in priority order: returning for energy, returning to the extra
		// stage, advancing to the next chapter, reopening the map, and otherwise the title screen;
		// exactly one branch runs.
		if( GlobalValue.noLifeGoFarmFlag )
		{
			GlobalValue.noLifeGoFarmFlag = false;
			// The camera is placed directly, and because m_currState is still None, SetState
			// records None as the previous state and snaps instead of animating.
			m_mainCamera.position = m_cameraEnergyBook.position;
			m_mainCamera.rotation = m_cameraEnergyBook.rotation;
			m_mainCamera.camera.fieldOfView = m_cameraEnergyBook.camera.fieldOfView;
			
			Vector3 cam = m_cameraChapterSelect.transform.position;
			cam.x = m_currLookChapter * m_bookDistance;
			m_cameraChapterSelect.transform.position = cam;
			
			UpdatePlayerOnBook( true );
			UpdateBook( true );
			
			SetState( MainMenuState.EnergyBook, false, false );
			
			// Assigned after SetState so that PageBack from the energy book leads back to the
			// extra stage or to the opened map.
			if( GlobalValue.extraStageFlag )
				m_prevState = MainMenuState.ExtraStage;
			else
			{
				//could also use new chapter_01 to add the first book open animation, but anyway it is a decoration.
				Animation anim = m_chapterBook[ m_currLookChapter ].GetComponentInChildren< BookChapterInit >().GetBookAnimation();
				// Setting time to the clip length with speed 1 shows the last frame of the open
				// animation, so the book appears already open without playing it.
				anim[ m_animBookOpen.name ].time = anim[ m_animBookOpen.name ].length;
				anim[ m_animBookOpen.name ].speed = 1.0f;
				anim.Play();
				m_bookScaleTimer[ m_currLookChapter ] = m_bookScaleTaketime;

				m_prevState = MainMenuState.MapSelect;
			}
		}
		else if( GlobalValue.extraStageFlag )
		{
			// Cleared here before use; the other navigation flags are cleared together after the
			// branches.
			GlobalValue.extraStageFlag = false;
			
			Vector3 cam = m_cameraChapterSelect.transform.position;
			cam.x = m_currLookChapter * m_bookDistance;
			m_cameraChapterSelect.transform.position = cam;
			
			m_mainCamera.position = m_cameraChapterSelect.position;
			m_mainCamera.rotation = m_cameraChapterSelect.rotation;
			m_mainCamera.camera.fieldOfView = m_cameraChapterSelect.camera.fieldOfView;
			
			UpdatePlayerOnBook( false );
			UpdateBook( true );
			
			SetState( MainMenuState.ExtraStage, false, false );
		}
		else if( GlobalValue.goChapterFlag && m_currLookChapter != -1 )
		{
			// Moves on to the next book unless the current one is already the last index; for
			// example, with 5 books index 3 becomes 4, and index 4 stays 4.
			if( m_currLookChapter < m_chapterBook.Length - 1 )
			{
				m_currLookChapter ++;
			}

			GlobalValue.goChapterFlag = false;

			Vector3 cam = m_cameraChapterSelect.transform.position;
			cam.x = m_currLookChapter * m_bookDistance;
			m_cameraChapterSelect.transform.position = cam;

			m_mainCamera.position = m_cameraChapterSelect.position;
			m_mainCamera.rotation = m_cameraChapterSelect.rotation;
			m_mainCamera.camera.fieldOfView = m_cameraChapterSelect.camera.fieldOfView;

			UpdatePlayerOnBook( false );
			UpdateBook( true );

			SetState( MainMenuState.ChapterSelect, false, false );
		}
		else if( GlobalValue.goMapFlag && CheckUnlock.instance.Chapter (CurrChapterName ()) == 2)
		{
			// Uses the book's near camera directly, the same pose the MapSelect flight ends on.
			Camera targetCam = m_chapterBook[ m_currLookChapter ].GetComponent< BookChapterInit >().m_cameraNear;
			m_mainCamera.position = targetCam.transform.position;
			m_mainCamera.rotation = targetCam.transform.rotation;
			m_mainCamera.camera.fieldOfView = targetCam.fieldOfView;
						
			//could also use new chapter_01 to add the first book open animation, but anyway it is a decoration.
			Animation anim = m_chapterBook[ m_currLookChapter ].GetComponentInChildren< BookChapterInit >().GetBookAnimation();
			anim[ m_animBookOpen.name ].time = anim[ m_animBookOpen.name ].length;
			anim[ m_animBookOpen.name ].speed = 1.0f;
			anim.Play();
			m_bookScaleTimer[ m_currLookChapter ] = m_bookScaleTaketime;
			
			UpdatePlayerOnBook( true );
			
			Vector3 cam = m_cameraChapterSelect.transform.position;
			cam.x = m_currLookChapter * m_bookDistance;
			m_cameraChapterSelect.transform.position = cam;
			
			UpdateBook( true );
			
			SetState( MainMenuState.MapSelect, false, false );
		}
		else
		{
			//get last chapter
			m_currLookChapter = 0;
			if( LevelInfoManager.instance != null && SaveSlot.instance != null )
			{
				// Derives the chapter from the saved stage's Chapter string, taking the last
				// underscore-separated part minus one; for example, "Chapter_03" gives 3 - 1 = 2.
				string last_stage =  ( string ) SaveSlot.instance.GetData( SaveSlot.savetype.PLAYER_POSITION, null, 0 );
				LevelInfo last_stage_info = LevelInfoManager.instance.GetLevelInfo( last_stage );
				if( last_stage_info != null )
				{
					string last_stage_chapter = last_stage_info.Chapter;
					
					// The extra-stage chapter name has no numeric suffix, so it is skipped and
					// index 0 stays.
					if( last_stage_chapter != "ExtraStage" )
					{
						string[] last_stage_chapter_itemname = last_stage_chapter.Split( '_' );
						m_currLookChapter = Convert.ToInt32( last_stage_chapter_itemname[ last_stage_chapter_itemname.Length - 1 ] ) - 1;
						
						// Clamped to 0 through Length - 2, so this path never selects the last
						// book; with 6 books a parsed index of 7 becomes 4.
						if( m_currLookChapter < 0 )
						{
							m_currLookChapter = 0;
						}
						else if( m_currLookChapter >= m_chapterBook.Length - 1 )
						{
							m_currLookChapter = m_chapterBook.Length - 2;
						}
					}
				}
			}
			// Both anchors move to the chosen book before the camera copies the title pose.
			Vector3 imm = m_cameraTitleScreen.position;
			imm.x = m_currLookChapter * m_bookDistance;
			m_cameraTitleScreen.position = imm;

			Vector3 cam = m_cameraChapterSelect.transform.position;
			cam.x = m_currLookChapter * m_bookDistance;
			m_cameraChapterSelect.transform.position = cam;
			
			m_mainCamera.position = m_cameraTitleScreen.position;
			m_mainCamera.rotation = m_cameraTitleScreen.rotation;
			m_mainCamera.camera.fieldOfView = m_cameraTitleScreen.camera.fieldOfView;

			UpdatePlayerOnBook();
			UpdateBook( true );
			
			SetState( MainMenuState.TitleScreen, false, false );
		}
		
		// Reset here so these flags only affect the first Start after they were set.
		GlobalValue.goChapterFlag = GlobalValue.noLifeGoFarmFlag = GlobalValue.goMapFlag = false;
		
		// Synced so the first UpdateBook call does not see a chapter change and play the choose
		// sound.
		m_prevLookChapter = m_currLookChapter;
		TimeManager.SetTimeScale( "Game", 1.0f );
	}
	
	/// <summary>
	/// The add and remove lists must name the same events with the same handlers, because OnDestroy
	/// calls this with false to detach everything Start attached.
	/// </summary>
	void RegisterEvent( bool bRegister )
	{
		if( true == bRegister )
		{
			EventManager.AddEventListener( gameObject, "GoChapterScreen", EventGoChapterScreen );
			EventManager.AddEventListener( gameObject, "GoTitleScreen", EventGoTitleScreen );
			EventManager.AddEventListener( gameObject, "GoEnergyBook", EventGoEnergyBook );
			EventManager.AddEventListener( gameObject, "MapEndFade", EventMapEndFade );
			EventManager.AddEventListener( gameObject, "PageBack", EventPageBack );
			EventManager.AddEventListener( gameObject, "GoExtraStagePage", EventGoExtraStagePage );
			EventManager.AddEventListener( gameObject, "GoAvatarStore", EventGoAvatarStore );
			
			EventManager.AddEventListener( gameObject, "ChapterUnlockPurchase", EventChapterUnlockPurchase );
			EventManager.AddEventListener( gameObject, "UnlockChapterFriend", EventUnlockChapterFriend );
			EventManager.AddEventListener( gameObject, "UnlockByStar", EventUnlockByStar );
			EventManager.AddEventListener( gameObject, "UnlockChapterFromPostProcessing", EventChapterUnlockFromPostProcessing );

			EventManager.AddEventListener( gameObject, "ChapterUnlockStart", EventChapterUnlockStart );
			EventManager.AddEventListener( gameObject, "ChapterUnlockKey", EventChapterUnlockKey );
			EventManager.AddEventListener( gameObject, "MainMenuLocker", EventMainMenuLocker );
			EventManager.AddEventListener( gameObject, "JumpIntoBookEnd", EventJumpIntoBookEnd );
			EventManager.AddEventListener( gameObject, "TutorialRecoverEnergy", EventTutorialRecoverEnergy );
			EventManager.AddEventListener( gameObject, "EnergyTutorialEnd", EventEnergyTutorialEnd );
			EventManager.AddEventListener( gameObject, "EnergyRecoverFull", EventEnergyRecoverFull );
			EventManager.AddEventListener( gameObject, "UnlockAnimFinish", EventUnlockAnimFinish );
			EventManager.AddEventListener( gameObject, "ExtraTutorialGetCoin", EventExtraTutorialGetCoin );
			
			EventManager.AddEventListener( gameObject, "ExtraStageTutorialStart", EventExtraStageTutorialStart );
			EventManager.AddEventListener( gameObject, "ExtraStageTutorialEnd", EventExtraStageTutorialEnd );
			
			EventManager.AddEventListener( gameObject, "StartAvatarTutorial1", EventAvatarTutorialStart );
			EventManager.AddEventListener( gameObject, "FinishAvatarTutorial", EventAvatarTutorialEnd );
			EventManager.AddEventListener(gameObject, "AskUnlockToFriend", OnAskUnlockToFriend);
			EventManager.AddEventListener(gameObject, "QuitGame", EventQuitGame);
			EventManager.AddEventListener(gameObject, "LoadOption", OnLoadOption);
			EventManager.AddEventListener(gameObject, "RevertStage", OnRevertStage);
			EventManager.AddEventListener(gameObject, "CancelRevertStage", OnCancelRevertStage);
		}
		else
		{
			EventManager.RemoveEventListener( gameObject, "GoChapterScreen", EventGoChapterScreen );
			EventManager.RemoveEventListener( gameObject, "GoTitleScreen", EventGoTitleScreen );
			EventManager.RemoveEventListener( gameObject, "GoEnergyBook", EventGoEnergyBook );
			EventManager.RemoveEventListener( gameObject, "MapEndFade", EventMapEndFade );
			EventManager.RemoveEventListener( gameObject, "PageBack", EventPageBack );
			EventManager.RemoveEventListener( gameObject, "GoExtraStagePage", EventGoExtraStagePage );
			EventManager.RemoveEventListener( gameObject, "GoAvatarStore", EventGoAvatarStore );
			
			EventManager.RemoveEventListener( gameObject, "ChapterUnlockPurchase", EventChapterUnlockPurchase );
			EventManager.RemoveEventListener( gameObject, "UnlockChapterFriend", EventUnlockChapterFriend );
			EventManager.RemoveEventListener( gameObject, "UnlockByStar", EventUnlockByStar );
			
			EventManager.RemoveEventListener( gameObject, "UnlockChapterFromPostProcessing", EventChapterUnlockFromPostProcessing );
			
			
			EventManager.RemoveEventListener( gameObject, "ChapterUnlockStart", EventChapterUnlockStart );
			EventManager.RemoveEventListener( gameObject, "ChapterUnlockKey", EventChapterUnlockKey );
			EventManager.RemoveEventListener( gameObject, "MainMenuLocker", EventMainMenuLocker );
			EventManager.RemoveEventListener( gameObject, "JumpIntoBookEnd", EventJumpIntoBookEnd );
			EventManager.RemoveEventListener( gameObject, "TutorialRecoverEnergy", EventTutorialRecoverEnergy );
			EventManager.RemoveEventListener( gameObject, "EnergyTutorialEnd", EventEnergyTutorialEnd );
			EventManager.RemoveEventListener( gameObject, "EnergyRecoverFull", EventEnergyRecoverFull );
			EventManager.RemoveEventListener( gameObject, "UnlockAnimFinish", EventUnlockAnimFinish );
			EventManager.RemoveEventListener( gameObject, "ExtraTutorialGetCoin", EventExtraTutorialGetCoin );
			
			
			EventManager.RemoveEventListener( gameObject, "ExtraStageTutorialStart", EventExtraStageTutorialStart );
			EventManager.RemoveEventListener( gameObject, "ExtraStageTutorialEnd", EventExtraStageTutorialEnd );
			
			EventManager.RemoveEventListener( gameObject, "StartAvatarTutorial1", EventAvatarTutorialStart );
			EventManager.RemoveEventListener( gameObject, "FinishAvatarTutorial", EventAvatarTutorialEnd );
			EventManager.RemoveEventListener(gameObject, "AskUnlockToFriend", OnAskUnlockToFriend);
			EventManager.RemoveEventListener(gameObject, "QuitGame", EventQuitGame);
			EventManager.RemoveEventListener(gameObject, "LoadOption", OnLoadOption);
			EventManager.RemoveEventListener(gameObject, "RevertStage", OnRevertStage);
			EventManager.RemoveEventListener(gameObject, "CancelRevertStage", OnCancelRevertStage);
			
		}
	}
	
	/// <summary>
	/// Dropping the saved in-progress stage stops EventGoChapterScreen from offering the revert
	/// dialog again, and then the menu goes to chapter select.
	/// </summary>
	bool OnCancelRevertStage(string eventID, System.Object origSource, bool paramBool, string paramString, System.Object[] paramEX)
	{
		SaveSlot.instance.DelData(SaveSlot.savetype.CURRENT_PLAYING_STAGE2, null);
		SetState(MainMenuState.ChapterSelect, false, false);
		return true;
	}
	
	/// <summary>
	/// Hands the saved stage name to whichever listener handles EventRevertStage; when Broadcast
	/// returns false, it logs and falls back to chapter select.
	/// </summary>
	bool OnRevertStage(string eventID, System.Object origSource, bool paramBool, string paramString, System.Object[] paramEX)
	{
		string revertStage = SaveSlot.instance.GetData(SaveSlot.savetype.CURRENT_PLAYING_STAGE2,
			"StageName", 0).ToString();
		if (!EventManager.Broadcast("EventRevertStage", gameObject, false, revertStage))
		{
			Debug.LogWarning("RevertStage error: can't parse SaveSlot data");
			SetState(MainMenuState.ChapterSelect, false, false);
		}
		return true;
	}
	
	bool OnLoadOption(string eventID, System.Object origSource, bool paramBool, string paramString, System.Object[] paramEX)
	{
		EventManager.Broadcast("LoadOptionButtomFB", this, false);
		return true;
	}
	
	/// <summary>
	/// With the network available, a logged-in player sends an ask_unlock request for the current
	/// chapter name, and a logged-out player gets the login panel; the event counts as handled
	/// either way.
	/// </summary>
	bool OnAskUnlockToFriend(string eventID, System.Object origSource, bool paramBool, string paramString, System.Object[] paramEX)
	{
		if (ServerSessionMgr.CheckNetWork(1, false))
		{
			if (FB.IsLoggedIn)
			{
				string locktype = CurrChapterName();
				FBMgr.instance.SendReq(FBUtil.FB_RequestType.ask_unlock, FBAskUnlockCallBack, null, locktype);
			}
			else
			{
				EventManager.Broadcast("LoadFacebookPanel", gameObject, true);
			}
		}
		
		return true;
	}

	bool EventQuitGame(string eventID, System.Object origSource, bool paramBool, string paramString, System.Object[] paramEX)
	{
		Application.Quit();
		return true;
	}
	
	/// <summary>
	/// Releases the FB camera lock before any other check, so the UI unlocks on error as well as on
	/// success.
	/// </summary>
	void FBAskUnlockCallBack(FBResult result)
	{
		NGUICameraLocker.UnlockFacebook();
		if (result.Error != null)
		{
			Debug.LogError(result.Error);
			return;
		}
		Dictionary<string, object> dict = JSON.Instance.Parse(result.Text) as Dictionary<string, object>;
		if (dict != null)
		{
			// A missing "cancelled" key is logged the same way as an explicit false.
			if (dict.ContainsKey("cancelled"))
			{
				bool isCancel = Convert.ToBoolean(dict["cancelled"]);
				if (isCancel)
				{
					APAnalytics.LogAskFriend("False");
				}
				else
				{
					APAnalytics.LogAskFriend("True");
				}
			}
			else
			{
				APAnalytics.LogAskFriend("True");
			}
			
			// The number of recipients is logged only when the "to" list is non-empty.
			if (dict.ContainsKey("to"))
			{
				ArrayList toList = dict["to"] as ArrayList;
				if (toList.Count > 0)
				{
					APAnalytics.LogAskFriendNumber(toList.Count.ToString());
				}
			}
		}
	}
	
	/// <summary>
	/// The unlocked broadcast runs after the listeners are removed, so other listeners are not left
	/// in the locked state when this object goes away.
	/// </summary>
	void OnDestroy()
	{
		RegisterEvent( false );
		
		EventManager.Broadcast( "MainMenuLocker", gameObject, false );
	}
	
	/// <summary>
	/// A FIRST_STARTUP value of 0 marks a first launch; it then writes the flag, 5 challenge pieces
	/// and the first stage as the player position, and later launches change nothing here.
	/// </summary>
	void InitSaveData()
	{
		if( SaveSlot.instance != null )
		{
			int firstStartup = Convert.ToInt32(SaveSlot.instance.GetData(SaveSlot.savetype.FIRST_STARTUP,null,0));
			if( firstStartup == 0 )
			{
				SaveSlot.instance.SaveData( SaveSlot.savetype.FIRST_STARTUP, 1, null );
				SaveSlot.instance.SaveData( SaveSlot.savetype.CHALLENGEPIECE, 5 );
        		SaveSlot.instance.SaveData( SaveSlot.savetype.PLAYER_POSITION, "Stage01-01" );
			}
			else
			{
				//also can set extra star here.
			}
		}
	}

	bool EventGoTitleScreen( string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX )
	{
		SetState( MainMenuState.TitleScreen );
		
		return true;
	}
	
	/// <summary>
	/// A saved stage name other than "0" or empty opens a yes/no dialog whose answers fire
	/// RevertStage or CancelRevertStage, and no state change happens yet.
	/// </summary>
	bool EventGoChapterScreen( string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX )
	{
		string revertStage = SaveSlot.instance.GetData(SaveSlot.savetype.CURRENT_PLAYING_STAGE2,
			"StageName", 0).ToString();
		Debug.Log("RevertStage: "+revertStage);
		if (revertStage != "0" && !String.IsNullOrEmpty(revertStage))
		{
			ConversationTextManager.SetOverrideText("RevertStageName", revertStage);
			DialogSystem.RequestDialog("DialogYesNo", ConversationTextManager.GetText("RevertStageConfimeDialog", true), "RevertStage", "CancelRevertStage");
		}
		else
		{
			// Leaving the extra stage snaps the camera with immediateSet, because the main camera
			// was disabled there and is re-enabled during teardown.
			if( m_currState == MainMenuState.ExtraStage )
			{
				SetState( MainMenuState.ChapterSelect, false, true );
			}
			else
			{
				SetState( MainMenuState.ChapterSelect );
			}
		}
		
		return true;
	}
	
	/// <summary>
	/// Same extra-stage snap rule as chapter select.
	/// </summary>
	bool EventGoEnergyBook( string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX )
	{
		APAnalytics.LogGetInEnergyBook();
		
		if( m_currState == MainMenuState.ExtraStage )
		{
			SetState( MainMenuState.EnergyBook, false, true );
		}
		else
		{
			SetState( MainMenuState.EnergyBook );
		}
		return true;
	}

	bool EventGoExtraStagePage( string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX )
	{
		SetState( MainMenuState.ExtraStage );

		return true;
	}
	
	bool EventGoAvatarStore( string eventID, System.Object origSource, bool paramBool, string paramString, System.Object[] paramEX )
	{
		SetState( MainMenuState.AvatarStore );
		return true;
	}
	
	/// <summary>
	/// Returns false without acting while the menu is locked, a tutorial runs, a blocking panel is
	/// open or a purchase is in progress; otherwise each state maps back to its parent.
	/// </summary>
	bool EventPageBack( string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX )
	{
		if (m_lockControl || CheckBackButtonLock())
			return false;
		
		switch( m_currState )
		{
		case MainMenuState.TitleScreen:
			EventManager.Broadcast("DialogQuitGame", gameObject, true);
			break;
		case MainMenuState.ChapterSelect:
			SetState( MainMenuState.TitleScreen );
			break;
		case MainMenuState.EnergyBook:
			APAnalytics.LogGetOutEnergyBook();

			// m_prevState may have been set by Start, so this can lead to ExtraStage or MapSelect
			// after a return to the menu.
			SetState(m_prevState);
			break;
		case MainMenuState.MapSelect:
			SetState( MainMenuState.ChapterSelect );
			break;
		case MainMenuState.ExtraStage:
			// When an extra chapter is open, back closes its list instead of leaving the extra
			// stage.
			if( GlobalValue.currExtraChapter != string.Empty )
			{
				EventManager.Broadcast("DestroyExtraStageListPanel", gameObject, true);
				EventManager.Broadcast( "OnExtraChapterExit", gameObject, true );
			}
			else
			{
				SetState( MainMenuState.ChapterSelect, true );
			}
			break;
		case MainMenuState.AvatarStore:
			// endFadeOut true forces the setup phase to run even if a map fade were pending.
			SetState( m_prevState, true );
			break;
		default:
			break;
		}
		
		return true;
	}

	/// <summary>
	/// Leaving MapSelect waits for the map panel to fade: SetState stores the target here and sets
	/// m_fadeOutDelay, and EventMapEndFade finishes the switch.
	/// </summary>
	MainMenuState m_delayNextState = MainMenuState.None;
	bool m_fadeOutDelay = false;
	/// <summary>
	/// Plays the open clip backward from its end to close the book, except when heading to the
	/// energy book, and then completes the deferred SetState with endFadeOut true.
	/// </summary>
	bool EventMapEndFade( string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX )
	{
		if( m_delayNextState != MainMenuState.EnergyBook )
		{
			Animation anim = m_chapterBook[ m_currLookChapter ].GetComponentInChildren< BookChapterInit >().GetBookAnimation();
			anim[ m_animBookOpen.name ].speed = -1.0f;
			anim[ m_animBookOpen.name ].time = anim[ m_animBookOpen.name ].length;
			anim.Play( m_animBookOpen.name );
			EventManager.SendObjectEvent( this.gameObject, "AudioUI_BookClose", this.gameObject, true );
		}
		
		SetState( m_delayNextState, true );
		
		return true;
	}
	
	/// <summary>
	/// The lock state comes from paramBool; the log reads origSource.name, so senders pass a
	/// non-null source.
	/// </summary>
	bool EventMainMenuLocker( string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX )
	{
		Debug.Log( "MainMenuLocker:" + paramBool + "||by||" + origSource.name );
		m_lockControl = paramBool;
		
		return true;
	}
	
	/// <summary>
	/// The unlock is logged to analytics only when the chapter was not already at unlock value 2,
	/// but UnlockChapter runs in every case.
	/// </summary>
	bool EventChapterUnlockPurchase( string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX )
	{	
		if (CheckUnlock.instance.Chapter (CurrChapterName ()) != 2)
			APAnalytics.LogUnlockChapter(CurrChapterName(), "Purchase");
		UnlockChapter(CurrChapterName());
		
		
		return true;
	}
	
	bool EventChapterUnlockFromPostProcessing(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX )
	{
		Debug.Log("UnlockChapter: " + (m_currLookChapter + 1));
		
		if (CheckUnlock.instance.Chapter (CurrChapterName ()) != 2)
			APAnalytics.LogUnlockChapter(CurrChapterName(), "Facebook");
		
		UnlockChapter (CurrChapterName ());
		return true;
	}
	
	/// <summary>
	/// Only acts in ChapterSelect: it opens the book from frame 0, moves to MapSelect and clears
	/// m_unlockChapState, which stops UpdateState from broadcasting this event every frame.
	/// </summary>
	bool EventJumpIntoBookEnd( string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX )
	{
		if( m_currState == MainMenuState.ChapterSelect )
		{
			Animation anim = m_chapterBook[ m_currLookChapter ].GetComponentInChildren< BookChapterInit >().GetBookAnimation();
			anim[ m_animBookOpen.name ].speed = 1.0f;
			anim[ m_animBookOpen.name ].time = 0.0f;
			anim.Play();
			EventManager.SendObjectEvent( this.gameObject, "AudioUI_BookOpen", this.gameObject, true );

			SetState( MainMenuState.MapSelect );
			
			m_unlockChapState = false;
		}
		
		return true;
	}
	
	/// <summary>
	/// Writes "&lt;chapter&gt;Lock" = 1, for example "Chapter_03Lock", both to the save slot and to
	/// the server; then it tells the book to play its unlock, removes the unlock panel, locks the
	/// menu and starts the timer that leads to JumpIntoBookEnd.
	/// </summary>
	void UnlockChapter( string chaptername )
	{
		SaveSlot.instance.SaveData( SaveSlot.savetype.UNLOCK, 1, chaptername + "Lock" );

		ServerSessionMgr.UpdateChapterLock( chaptername + "Lock", 1 );
		
		EventManager.SendObjectEvent( m_chapterBook[ m_currLookChapter ], "UnlockChapter", gameObject, true );
		EventManager.Broadcast( "DestroyChapterUnlock", gameObject, true );
		
		EventManager.Broadcast( "MainMenuLocker", gameObject, true );
		
		EventManager.SendObjectEvent( this.gameObject, "AudioUI_Unlock", this.gameObject, true );
		
		m_unlockChapState = true;
		m_unlockChapTimer = 0.0f;
	}
	
	/// <summary>
	/// paramEX[0] is the FB id and paramEX[1] the chapter name; the id is added to that chapter's
	/// saved list only if it is absent, so a repeated helper counts once toward the 3 checked in
	/// UpdateChapterMenu.
	/// </summary>
	bool EventUnlockChapterFriend( string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX )
	{
		Debug.Log("FB Event: UnlockChapterFriend begin!!!");
		if( paramEX[ 0 ] != null && paramEX[ 1 ] != null )
		{
			string fbid = paramEX[ 0 ].ToString();
			string chapter = paramEX[ 1 ].ToString();
			Debug.Log("fbid:" + fbid);
			Debug.Log("chapter:" + chapter);
			Debug.Log("CurrChapterName:" + CurrChapterName());
			
			if( fbid != string.Empty && chapter != string.Empty )
			{
				Debug.Log("SaveSlot save begin: UNLOCK_CHAPTER_FBIDs!!!");
				object saveValue = null;
				saveValue = SaveSlot.instance.GetData( SaveSlot.savetype.UNLOCK_CHAPTER_FBIDs, chapter );

				Debug.Log("SaveSlot save begin: 1");
				ArrayList fbidArray = null;
				Debug.Log("SaveSlot save begin: 2");
				// A missing value, or one that is not an ArrayList, starts a new empty list.
				if( saveValue != null )
				{
					Debug.Log("SaveSlot save begin: 4");
					fbidArray = saveValue as ArrayList;
				}
				
				if( fbidArray == null )
				{
					fbidArray = new ArrayList();
				}

				
				
				Debug.Log("SaveSlot save begin: 5");
				if( fbidArray.Contains( fbid ) == false )
				{
					Debug.Log("SaveSlot save begin: 6");
					Debug.Log ("add chapter:" + chapter + "fbid:" + fbid);
					fbidArray.Add( fbid );
					
					Debug.Log("SaveSlot save begin: 7");
					SaveSlot.instance.SaveData( SaveSlot.savetype.UNLOCK_CHAPTER_FBIDs, fbidArray, chapter );


					APAnalytics.LogGetTicket(fbid);
				}
				else
				{
					Debug.Log ("chapter:" + chapter + "already have fbid:" + fbid);
				}
				
				Debug.Log("SaveSlot save end: UNLOCK_CHAPTER_FBIDs!!!");
			}
		}
		
		
		return true;
	}
	
	/// <summary>
	/// Returns -1 when the chapter info or its "star_need" key is missing; otherwise it parses the
	/// stored string, so a non-numeric value throws.
	/// </summary>
	int GetChapterUnlockStar( string chapterName )
	{
		Dictionary<string, System.Object> chapter = ( Dictionary<string, System.Object> ) ChapterListMgr.instance.GetChapterInfo( chapterName );
		
		int needStars = -1;
		if(chapter != null && chapter.ContainsKey("star_need"))
		{
			needStars = int.Parse((string)chapter["star_need"]);
		}
		
		return needStars;
	}
	
	/// <summary>
	/// Same lookup rules as GetChapterUnlockStar, using the "coin_need" key.
	/// </summary>
	int GetChapterUnlockCoin( string chapterName )
	{
		Dictionary<string, System.Object> chapter = ( Dictionary<string, System.Object> ) ChapterListMgr.instance.GetChapterInfo( chapterName );
		
		int needCoins = -1;
		if(chapter != null && chapter.ContainsKey("coin_need"))
		{
			needCoins = int.Parse((string)chapter["coin_need"]);
		}
		
		return needCoins;
	}
	
	bool EventChapterUnlockStart( string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX )
	{
		//star unlock show
		string chapterName = string.Format( "Chapter_{0:00}", m_currLookChapter + 1 );
		int needStarCount = GetChapterUnlockStar( chapterName );
		int totalStars = 0;
		if(LevelInfoManager.instance != null)
		{
			totalStars = LevelInfoManager.instance.GetPlayerTotalStar();
		}
		// The shown count never exceeds the requirement: 14 stars against 10 needed shows "10/10",
		// and a missing requirement of -1 shows "-1/-1".
		if(totalStars > needStarCount)
		{
			totalStars = needStarCount;
		}
		string starsInfo = totalStars.ToString() + "/" + needStarCount.ToString();
		
		EventManager.Broadcast( "SetStarToUnlock", gameObject, true, starsInfo );		
		//coins unlock show
		int needCoinCount = GetChapterUnlockCoin( chapterName );
		string coinsInfo = needCoinCount.ToString();
		
		EventManager.Broadcast( "SetCoinToUnlock", gameObject, true, coinsInfo );
		return true;
	}
	
	bool EventChapterUnlockKey( string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX )
	{
		int saveUnlockCount = SaveSlot.instance.GetNumUnlockChapterRecords( CurrChapterName() );
		// Remaining friend keys out of 3; one recorded id shows 2, and more than 3 records gives a
		// negative number.
		saveUnlockCount = 3 - saveUnlockCount;
		ConversationTextManager.SetOverrideText( "ChatperUnlockKeyNum", saveUnlockCount.ToString() );
		
		return true;
	}
	
	bool EventUnlockByStar( string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX )
	{
		//get chapter config
		string chapterName = string.Format( "Chapter_{0:00}", m_currLookChapter + 1 );
		int needStarCount = GetChapterUnlockStar( chapterName );
		
		//get player star
		int totalStars = 0;
		System.Collections.Hashtable stageMap = LevelInfoManager.instance.GetSatgeMap();
		// Counts only levels whose Enable is exactly "TRUE", and caps each level at 3 stars.
		foreach( DictionaryEntry pair in stageMap )
		{
			LevelInfo level = ( LevelInfo ) pair.Value;
			if(level.Enable == "TRUE")
			{
				int star = Convert.ToInt32( SaveSlot.instance.GetData( SaveSlot.savetype.STARFOUND, level.LevelName, 0 ) );
				
				if( star > 3 ) star = 3;
				
				totalStars += star;
			}
		}
		
		//get chapter coin
		int needCoinCount = GetChapterUnlockCoin( chapterName );
		
		//Should save coin count first; This line is used for unlocking chapter by coins
		if( MoneyMgr.Sub( needCoinCount.ToString(), MoneyType.CHAPTER ) )
		{
			if (CheckUnlock.instance.Chapter (CurrChapterName ()) != 2)
				APAnalytics.LogUnlockChapter(CurrChapterName(), "Star");
			UnlockChapter(CurrChapterName());
		}
		else
		{	
			EventManager.Broadcast( "DialogMoneyNotEnough", gameObject, true );
		}
		
		return true;
	}
	
	/// <summary>
	/// Static so other code can start the tutorial; the flag it sets keeps FinishTranslate from
	/// releasing the menu and energy locks until EventEnergyTutorialEnd runs.
	/// </summary>
	public static void ActivateLowEnergyTutorial( UnityEngine.Object obj = null )
	{
		EventManager.Broadcast( "MainMenuLocker", obj, true );
		
		EventManager.Broadcast( "StartEnergyTutorial1", obj, true );
		EventManager.Broadcast( "DestroyHintTouchBook", obj, true );
		EventManager.Broadcast( "EnergyAddLocker", obj, true );
		
		m_isEnergyTutorial = true;
	}
	
	/// <summary>
	/// Uses the same suffix parsing as Start, for example "Chapter_04" gives 3; nothing changes
	/// when no stage is saved or the extra-stage flag is set, and no clamping is applied here.
	/// </summary>
	public static void SetCurrentChapter()
	{
		string last_stage = SaveSlot.instance.GetData( SaveSlot.savetype.CURRENT_PLAYING_STAGE2, "StageName", 0 ).ToString();
		if( last_stage != "0" && !string.IsNullOrEmpty( last_stage ) && !GlobalValue.extraStageFlag )
		{
			LevelInfo last_stage_info = LevelInfoManager.instance.GetLevelInfo( last_stage );
			if( last_stage_info != null )
			{
				string last_stage_chapter = last_stage_info.Chapter;
				
				string[] last_stage_chapter_itemname = last_stage_chapter.Split( '_' );
				m_currLookChapter = Convert.ToInt32( last_stage_chapter_itemname[ last_stage_chapter_itemname.Length - 1 ] ) - 1;
			}
		}
	}
	
	/// <summary>
	/// Uses two save flags: the first time energy drops below 5 it records EnergyTutorialStart and
	/// launches the tutorial; while the tutorial has started but EnergyTutorial is still 0, it
	/// forces energy to 0 and relaunches it on every check. It returns true when the tutorial was
	/// launched.
	/// </summary>
	private bool CheckLowEnergy()
	{
		int lowEnergyTutorialStarted = Convert.ToInt32( SaveSlot.instance.GetData( SaveSlot.savetype.UNLOCK, "EnergyTutorialStart", 0 ) );
		if( lowEnergyTutorialStarted == 0 )	// no tutorial start flag
		{
			if( EnergyManager.GetCurrEnergy() < 5 )
			{
				SaveSlot.instance.SaveData( SaveSlot.savetype.UNLOCK, 1, "EnergyTutorialStart" );
				ServerSessionMgr.UpdateChapterLock( "EnergyTutorialStart", 1 );
				ActivateLowEnergyTutorial( this.gameObject );
				return true;
			}
		}
		else	// energy tutorial has started
		{
			if( Convert.ToInt32( SaveSlot.instance.GetData( SaveSlot.savetype.UNLOCK, "EnergyTutorial", 0 ) ) == 0 )//real tutorial finished or not
			{
				EnergyManager.SetCurrEnergy( 0 );
				ActivateLowEnergyTutorial( this.gameObject );
				return true;
			}
		}
		
		return false;
	}
	
	/// <summary>
	/// Reverses the locks set by ActivateLowEnergyTutorial and FinishTranslate and records
	/// completion, so CheckLowEnergy returns false from now on.
	/// </summary>
	bool EventEnergyTutorialEnd( string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX )
	{
		EventManager.Broadcast( "MainMenuLocker", gameObject, false );
		EventManager.Broadcast( "LockEnergyBookPlant", gameObject, false );
		EventManager.Broadcast( "LockEnergyBookBack", gameObject, false );
		EventManager.Broadcast( "EnergyAddLocker", gameObject, false );
		
		SaveSlot.instance.SaveData( SaveSlot.savetype.UNLOCK, 1, "EnergyTutorial" );
		ServerSessionMgr.UpdateChapterLock( "EnergyTutorial", 1 );
		m_isEnergyTutorial = false;
		
		return true;
	}

	/// <summary>
	/// Grants 10 energy and moves the tutorial to its second step.
	/// </summary>
	bool EventTutorialRecoverEnergy( string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX )
	{
		EnergyManager.AddCurrEnergy( 10 );
		EventManager.Broadcast( "StartEnergyTutorial2", gameObject, true );
	
		return true;
	}

	bool EventEnergyRecoverFull( string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX )
	{
		EnergyManager.FillCurrEnergy();
		
		EventManager.Broadcast( "OpenTutorial_7", gameObject, true, "EnergyBookIAP3", null, new Vector2( 0.2f, 0.2f ) );
		
		return true;
	}
	
	/// <summary>
	/// Plays the same jump-in animation and effect pair that a tap on an open book triggers, with
	/// the menu locked meanwhile.
	/// </summary>
	bool EventUnlockAnimFinish( string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX )
	{
		DebugMenu.AddDebugMessage( "UnlockAnimFinish recieved" );
		
		EventManager.Broadcast( "MainMenuLocker", gameObject, true );
		EventManager.SendObjectEvent( m_chapterBook[ m_currLookChapter ], "PlayJumpBookAnim", gameObject, true );
		EventManager.SendObjectEvent( m_chapterBook[ m_currLookChapter ], "ShowEffectJumpIn", gameObject, true );
		
		return true;
	}
	
	/// <summary>
	/// The save flag makes this a one-time grant of 200; Start takes the coins back unless
	/// EventExtraStageTutorialEnd recorded ExtraTutorialGetCoinEnd.
	/// </summary>
	bool EventExtraTutorialGetCoin( string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX )
	{
		//drive code for catching the money, without panel
		
		//money income system
		if( Convert.ToInt32( SaveSlot.instance.GetData( SaveSlot.savetype.UNLOCK, "ExtraTutorialGetCoin", 0 ) ) == 0 )
		{
			MoneyMgr.Add( "200", MoneyType.SYSTEM );
			SaveSlot.instance.SaveData( SaveSlot.savetype.UNLOCK, 1, "ExtraTutorialGetCoin" );
		}
		
		return true;
	}

	bool EventExtraStageTutorialStart( string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX )
	{
		m_isExtraStageTutorial = true;
		return true;
	}
	
	/// <summary>
	/// ExtraTutorialGetCoinEnd is the flag that Start checks before taking back the tutorial coins.
	/// </summary>
	bool EventExtraStageTutorialEnd( string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX )
	{
		m_isExtraStageTutorial = false;
		
		SaveSlot.instance.SaveData( SaveSlot.savetype.UNLOCK, 1, "ExtraStageTutorial" );
		//to defrost coins in main menu.
		SaveSlot.instance.SaveData( SaveSlot.savetype.UNLOCK, 1, "ExtraTutorialGetCoinEnd" );

		SaveSlot.instance.SaveData( SaveSlot.savetype.UNLOCK, 1, "ExtraEnteredExtraChapter_01" );

		return true;
	}
	
	bool EventAvatarTutorialStart( string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX )
	{
		m_isAvatarTutorial = true;
		return true;
	}
	
	bool EventAvatarTutorialEnd( string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX )
	{
		m_isAvatarTutorial = false;
		
		return true;
	}
	
	/// <summary>
	/// The looked-at book's timer rises and the others fall, and scale = Lerp(one, m_bookScaleSize,
	/// timer / taketime); with taketime 0.5 and timer 0.25 the ratio is 0.5, giving scale 1.1 for a
	/// size of 1.2. forceFinish jumps every timer to its end value.
	/// </summary>
	void UpdateBook( bool forceFinish = false )
	{
		if( m_chapterBook != null )
		{
			for( int i = 0; i < m_chapterBook.Length; ++i )
			{
				if( i == m_currLookChapter )
				{
					if( forceFinish )
					{
						m_bookScaleTimer[ i ] = m_bookScaleTaketime;
						m_chapterBook[ i ].transform.localScale = m_bookScaleSize;
					}
					else if( m_bookScaleTimer[ i ] < m_bookScaleTaketime )
					{
						m_bookScaleTimer[ i ] += Time.deltaTime;
						if( m_bookScaleTimer[ i ] > m_bookScaleTaketime )
							m_bookScaleTimer[ i ] = m_bookScaleTaketime;
						
						float c = ( m_bookScaleTimer[ i ] ) / m_bookScaleTaketime;
						m_chapterBook[ i ].transform.localScale = Vector3.Lerp( Vector3.one, m_bookScaleSize, c );
					}
				}
				else
				{
					if( forceFinish )
					{
						m_bookScaleTimer[ i ] = 0.0f;
						m_chapterBook[ i ].transform.localScale = Vector3.one;
					}
					else if( m_bookScaleTimer[ i ] > 0.0f )
					{
						m_bookScaleTimer[ i ] -= Time.deltaTime;
						if( m_bookScaleTimer[ i ] < 0.0f )
							m_bookScaleTimer[ i ] = 0.0f;
						
						float c = ( m_bookScaleTimer[ i ] ) / m_bookScaleTaketime;
						m_chapterBook[ i ].transform.localScale = Vector3.Lerp( Vector3.one, m_bookScaleSize, c );
					}
				}
			}
		}

		// On a chapter change, a non-forced update plays the choose sound and counts as player
		// input, which suppresses the touch hint, and the player figure moves to the new book.
		if( m_prevLookChapter != m_currLookChapter )
		{
			m_prevLookChapter = m_currLookChapter;
			
			if( !forceFinish )
			{
				EventManager.SendObjectEvent( this.gameObject, "AudioUI_BookChoose", this.gameObject, true );
				m_bDidControl = true;
			}
			
			UpdatePlayerOnBook();
		}
	}
	
	/// <summary>
	/// The index is one less than the chapter number: -1 gives "Chapter_00", 0 gives "Chapter_01"
	/// and 9 gives "Chapter_10".
	/// </summary>
	public static string CurrChapterName()
	{
		return string.Format( "Chapter_{0:00}", m_currLookChapter + 1 );
	}
	
	/// <summary>
	/// Shows the player figure only on the current book; hideAll hides it on every book, as used
	/// when opening onto the energy book or the map.
	/// </summary>
	void UpdatePlayerOnBook( bool hideAll = false )
	{
		for( int i = 0; i < m_chapterBook.Length; ++i )
		{
			if( i == m_currLookChapter && !hideAll )
			{
				EventManager.SendObjectEvent( m_chapterBook[ i ], "ShowPlayerOnBook", gameObject, true );
				EventManager.SendObjectEvent( m_chapterBook[ i ], "PlayIdleBook", gameObject, true );
			}
			else
			{
				EventManager.SendObjectEvent( m_chapterBook[ i ], "ShowPlayerOnBook", gameObject, false );
			}
		}
	}
	
	/// <summary>
	/// Runs in two phases: tearing down the current state and setting up nextState. Leaving
	/// MapSelect defers the setup until EventMapEndFade calls again with endFadeOut; on that second
	/// call the teardown is skipped because m_fadeOutDelay is still set, so it runs only once.
	/// </summary>
	void SetState( MainMenuState nextState, bool endFadeOut = false, bool immediateSet = false )
	{
		if( !m_fadeOutDelay )
		{
			switch( m_currState )
			{
			case MainMenuState.TitleScreen:
				{
					EventManager.Broadcast( "DestroyTitlePanel", gameObject, true );
				}
				break;
			case MainMenuState.ChapterSelect:
				{
					m_fixChapterCamera = false;
					EventManager.Broadcast( "DestroyChapterPanel", gameObject, true );
					EventManager.Broadcast( "DestroyHintTouchBook", gameObject, true );
				}
				break;
			case MainMenuState.EnergyBook:
				{
					EventManager.Broadcast( "DestroyEnergyBookPanel", gameObject, true );
				}
				break;
			case MainMenuState.MapSelect:
				{
					EventManager.Broadcast( "FadeoutMapPanel", gameObject, true );
					EventManager.Broadcast( "DestroyMapSidePanel", gameObject, true );

					m_fadeOutDelay = true;
					m_delayNextState = nextState;
					
					m_bDidControl = true;
				}
				break;
			case MainMenuState.ExtraStage:
				// The main camera is turned back on unless the menu moves to the avatar store,
				// which keeps it hidden as well.
				if( nextState != MainMenuState.AvatarStore )
				{
					StartCoroutine( SwitchMainCameraEnable( true, 0.0f ) );
				}
				EventManager.Broadcast( "DestroyExtraChapterPanel", gameObject, true );
				break;
			case MainMenuState.AvatarStore:
				if( nextState != MainMenuState.ExtraStage )
				{
					m_avatarCamera.camera.enabled = false;
					
					StartCoroutine( SwitchMainCameraEnable( true, 0.0f ) );
				}
				EventManager.Broadcast( "DestroyAvatarPanel", gameObject, true );
				break;
			default:
				break;
			}
			
			// m_prevState changes only during teardown, so the deferred second call keeps
			// MapSelect as the previous state.
			m_prevState = m_currState;
		}
		
		if( !m_fadeOutDelay || endFadeOut || immediateSet )
		{
			m_fadeOutDelay = false;
			
			switch( nextState )
			{
			case MainMenuState.TitleScreen:
				{
					Vector3 cam = m_cameraTitleScreen.transform.position;
					cam.x = m_currLookChapter * m_bookDistance;
					m_cameraTitleScreen.transform.position = cam;
					
					m_targetCameraPos = m_cameraTitleScreen.position;
					m_targetCameraRot = m_cameraTitleScreen.rotation;
					m_targetCameraFoV = m_cameraTitleScreen.camera.fieldOfView;
					
					m_translateTaketime = m_changeStateTaketime;

					// Coming from chapter select the figure is already shown, so it is shown again
					// only from other states.
					if( m_prevState != MainMenuState.ChapterSelect )
					{
						EventManager.SendObjectEvent( m_chapterBook[ m_currLookChapter ], "ShowPlayerOnBook", gameObject, true );
						EventManager.SendObjectEvent( m_chapterBook[ m_currLookChapter ], "PlayIdleBook", gameObject, true );
					}
				}
				break;
			case MainMenuState.ChapterSelect:
				{
					m_targetCameraPos = m_cameraChapterSelect.position;
					m_targetCameraRot = m_cameraChapterSelect.rotation;
					m_targetCameraFoV = m_cameraChapterSelect.camera.fieldOfView;
					
					m_chapterDragging = false;
					
					m_translateTaketime = m_changeStateTaketime;

					// Coming back from the map, the flight lasts the full open clip so the camera
					// pull-back matches the book closing in EventMapEndFade.
					if( m_prevState == MainMenuState.MapSelect )
					{
						m_translateTaketime = m_animBookOpen.length;
					}
				}
				break;
			case MainMenuState.EnergyBook:
				{
					if( null != m_currSystemManager )
						Destroy( m_currSystemManager );
					m_currSystemManager = ( GameObject ) ( Instantiate( m_systemEnergyBook ) );
					
					m_targetCameraPos = m_cameraEnergyBook.position;
					m_targetCameraRot = m_cameraEnergyBook.rotation;
					m_targetCameraFoV = m_cameraEnergyBook.camera.fieldOfView;
					
					m_translateTaketime = m_changeStateTaketime;
				}
				break;
			case MainMenuState.MapSelect:
				{
					// From chapter select the flight has two legs: first to the book's far camera
					// in 0.75 of the clip length, then UpdateState continues to the near camera in
					// m_changeStateTaketime; for a 2-second clip that is 1.5 seconds plus the
					// default 0.5.
					if( m_prevState == MainMenuState.ChapterSelect )
					{
						m_translateTaketime = m_animBookOpen.length * 0.75f;

						Camera targetCam = m_chapterBook[ m_currLookChapter ].GetComponent< BookChapterInit >().m_cameraFar;
						m_targetCameraPos = targetCam.transform.position;
						m_targetCameraRot = targetCam.transform.rotation;
						m_targetCameraFoV = targetCam.fieldOfView;
						
						m_bSpecialTranslate = true;
					}
					else
					{
						m_translateTaketime = m_changeStateTaketime;
						
						//could also use new chapter_01 to add the first book open animation, but anyway it is a decoration.
						Animation anim = m_chapterBook[ m_currLookChapter ].GetComponentInChildren< BookChapterInit >().GetBookAnimation();
						anim[ m_animBookOpen.name ].time = anim[ m_animBookOpen.name ].length;
						anim[ m_animBookOpen.name ].speed = 1.0f;
						anim.Play();
						m_bookScaleTimer[ m_currLookChapter ] = m_bookScaleTaketime;
						
						Camera targetCam = m_chapterBook[ m_currLookChapter ].GetComponent< BookChapterInit >().m_cameraNear;
						m_targetCameraPos = targetCam.transform.position;
						m_targetCameraRot = targetCam.transform.rotation;
						m_targetCameraFoV = targetCam.fieldOfView;
					}
					
					EventManager.SendObjectEvent( m_chapterBook[ m_currLookChapter ], "ShowPlayerOnBook", gameObject, false );
					
					EventManager.Broadcast( "DestroyPhotoFramePanel", gameObject, true, null );
				}
				break;
				
			case MainMenuState.ExtraStage:
				{
					// The main camera is switched off after 1 second, and only if the menu is
					// still in ExtraStage or AvatarStore by then; the target is the current pose,
					// and the forced immediateSet makes FinishTranslate run right away.
					StartCoroutine( SwitchMainCameraEnable( false, 1.0f ) );
					
					m_targetCameraPos = m_mainCamera.position;
					m_targetCameraRot = m_mainCamera.rotation;
					m_targetCameraFoV = m_mainCamera.camera.fieldOfView;
					
					m_chapterDragging = false;
					
					m_translateTaketime = m_changeStateTaketime;

					immediateSet = true; // forced
				}
				break;
			case MainMenuState.AvatarStore:
				{
					// The avatar camera takes over from the main camera, which
					// SwitchMainCameraEnable turns off after the same 1-second delay.
					m_avatarCamera.camera.enabled = true;
					StartCoroutine( SwitchMainCameraEnable( false, 1.0f ) );
					
					if( null != m_currSystemManager )
						Destroy( m_currSystemManager );
					m_currSystemManager = ( GameObject ) ( Instantiate( m_systemAvatarStore ) );
					
					m_targetCameraPos = m_cameraChapterSelect.position;
					m_targetCameraRot = m_cameraChapterSelect.rotation;
					m_targetCameraFoV = m_cameraChapterSelect.camera.fieldOfView;
					
					m_chapterDragging = false;
					
					m_translateTaketime = m_changeStateTaketime;

					immediateSet = true; // forced
				}
				break;
			default:
				break;
			}
			
			m_currState = nextState;
			
			// Animates unless this is the first state or an immediate set, and locks the menu and
			// energy adding during the flight; FinishTranslate releases the locks, apart from
			// during the energy tutorial.
			if( MainMenuState.None != m_prevState && !immediateSet )
			{
				m_bTranslating = true;
				m_prevCameraPos = m_mainCamera.position;
				m_prevCameraRot = m_mainCamera.rotation;
				m_prevCameraFoV = m_mainCamera.camera.fieldOfView;
				m_stateTimer = 0.0f;
				
				EventManager.Broadcast( "MainMenuLocker", gameObject, true );
				EventManager.Broadcast( "EnergyAddLocker", gameObject, true );
			}
			else
			{
				// Snap path: the pose is applied at once and arrival runs in the same call.
				m_bTranslating = false;
				m_mainCamera.position = m_targetCameraPos;
				m_mainCamera.rotation = m_targetCameraRot;
				m_mainCamera.camera.fieldOfView = m_targetCameraFoV;
				
				FinishTranslate();
			}
		}
	}
	
	/// <summary>
	/// Runs when the camera reaches the new state; it removes the system instance when neither the
	/// previous nor the current state uses one, then does per-state arrival work, and finally
	/// unlocks unless the energy tutorial holds the lock.
	/// </summary>
	void FinishTranslate()
	{
		if( ( MainMenuState.EnergyBook == m_prevState || MainMenuState.AvatarStore == m_prevState )
			&& MainMenuState.EnergyBook != m_currState && MainMenuState.AvatarStore != m_currState )
		{
			if( null != m_currSystemManager )
				Destroy( m_currSystemManager );
		}
		
		switch( m_currState )
		{
		case MainMenuState.TitleScreen:
			{
				EventManager.Broadcast( "UIGame.MainMenu", gameObject, true );
				
				//-poll extra chapter
				ServerSessionMgr.CheckSystemExtraChapter();
				// Registers the 120-second poll only if no timer is active and Chapter_02 has a
				// nonzero unlock value.
				if( !TimerManager.instance.checkEventExist( m_checkExtraChapterTimerIndex ) )
				{
					if( CheckUnlock.instance.Chapter("Chapter_02") != 0 )
						m_checkExtraChapterTimerIndex = TimerManager.instance.register( m_checkExtraChapterTimer, CheckExtraNewChapter, -1, true );
				}
				CheckAnnouncement();
			}
			break;
		case MainMenuState.ChapterSelect:
			{
				EventManager.Broadcast( "CheckUnfinishedPurchasing", gameObject, true );
				EventManager.Broadcast( "AddEXP", this, true, null );
				
				
				EventManager.Broadcast( "UIGame.ChapterSelect", gameObject, true );
				m_fixChapterCamera = false;
			
				// The jump-out effects and spawn sound play only when arriving from a state other
				// than these four, such as MapSelect.
				if( m_prevState != MainMenuState.TitleScreen && m_prevState != MainMenuState.EnergyBook 
				&& m_prevState != MainMenuState.ExtraStage && m_prevState != MainMenuState.AvatarStore)
				{
					EventManager.SendObjectEvent( m_chapterBook[ m_currLookChapter ], "ShowPlayerOnBook", gameObject, true );
					EventManager.SendObjectEvent( m_chapterBook[ m_currLookChapter ], "PlayIdleBook", gameObject, true );
						
					EventManager.SendObjectEvent( m_chapterBook[ m_currLookChapter ], "StartPlayerScale", gameObject, true );
					EventManager.SendObjectEvent( m_chapterBook[ m_currLookChapter ], "ShowEffectJumpOut", gameObject, true );
					
					EventManager.Broadcast( "AudioCharacter_Spawn", gameObject, true );
				}
				
				//Check if energy tutorial has started
				CheckLowEnergy();
			}
			break;
		case MainMenuState.EnergyBook:
			{
				EventManager.Broadcast( "UIGame.EnergyBook", gameObject, true );
				
				if( m_isEnergyTutorial )
				{
					EventManager.Broadcast( "LockEnergyBookPlant", gameObject, true );
					EventManager.Broadcast( "LockEnergyBookBack", gameObject, true );
					EventManager.Broadcast( "StartEnergyTutorial3", gameObject, true );
				}
			}
			break;
		case MainMenuState.MapSelect:
			{
				EventManager.Broadcast( "UIGame.Map", gameObject, true );
				
				// Index 2 gives the event name "LoadMapChapter_03Panel".
				string srcMapChapter = string.Format( "LoadMapChapter_{0:00}Panel", m_currLookChapter + 1 );
				EventManager.Broadcast( srcMapChapter, gameObject, true );
				
				CheckLowEnergy();
			}
			break;
		case MainMenuState.ExtraStage:
			{
				EventManager.Broadcast( "UIGame.ExtraStage", gameObject, true );
				
				EnteredExtraStage();
				
				CheckLowEnergy();
			}
			
			break;
		case MainMenuState.AvatarStore:
			{
				EventManager.Broadcast( "UIGame.AvatarStore", gameObject, true );
				
				// Analytics logs the first visit only, with the player's saved stage; the flag is
				// written afterwards.
				if( SaveSlot.instance.GetData( SaveSlot.savetype.UNLOCK, "EnteredAvatarStore", 0 ).ToString() == "0" )
				{
					string currStageName = ( string ) SaveSlot.instance.GetData( SaveSlot.savetype.PLAYER_POSITION, null, 0 );
					APAnalytics.LogEntryAvatarShop(currStageName);
				}
				
				SaveSlot.instance.SaveData( SaveSlot.savetype.UNLOCK, 1, "EnteredAvatarStore" );

				//to stop counting avatar change items for the tutorial energy
				SaveSlot.instance.SaveData( SaveSlot.savetype.NUMBER_OF_ITEMS, AvatarStoreSystem.AvatarItemAmount, "AvatarItemAmount" );
			}
			break;
		default:
			break;
		}
		
		if( !m_isEnergyTutorial )
		{
			EventManager.Broadcast("MainMenuLocker", gameObject, false);
			EventManager.Broadcast( "EnergyAddLocker", gameObject, false );
		}
	}
	
	void CheckAnnouncement()
	{
		if( ServerAnnouncementPanel.CheckAnnouncmentExist() )
		{
			EventManager.Broadcast( "ServerAnnouncementPanel", gameObject, true, null, null, new Vector2( 0.2f, 0.2f ) );
		}
	}
	
	/// <summary>
	/// Marks the extra stage as entered; if the NewExtraStage flag is 1 it clears it and either
	/// registers the poll timer or resets the existing one. Otherwise a missing timer is
	/// registered, and a running timer still below 120 seconds elapsed is given the full interval
	/// and half of it (120 and 60 with the default).
	/// </summary>
	void EnteredExtraStage()
	{
		SaveSlot.instance.SaveData( SaveSlot.savetype.UNLOCK, 1, "EnteredExtraStage" );
		
		if( Convert.ToInt32( SaveSlot.instance.GetData( SaveSlot.savetype.NUMBER_OF_ITEMS, "NewExtraStage", 0 ) ) == 1 )
		{
			SaveSlot.instance.SaveData( SaveSlot.savetype.NUMBER_OF_ITEMS, 0, "NewExtraStage" );
			
			//auto next 2 min
			if( !TimerManager.instance.checkEventExist( m_checkExtraChapterTimerIndex ) && CheckUnlock.instance.Chapter("Chapter_02") != 0 )
			{
				m_checkExtraChapterTimerIndex = TimerManager.instance.register( m_checkExtraChapterTimer, CheckExtraNewChapter, -1, true );
			}
			else
			{
				TimerManager.instance.resetTimer( m_checkExtraChapterTimerIndex );
			}
		}
		else
		{
			//Set timer at start if open fast
			if( !TimerManager.instance.checkEventExist( m_checkExtraChapterTimerIndex ) && CheckUnlock.instance.Chapter("Chapter_02") != 0 )
			{
				m_checkExtraChapterTimerIndex = TimerManager.instance.register( m_checkExtraChapterTimer, CheckExtraNewChapter, -1, true );
			}
			else
			{
				if( TimerManager.instance.getElapsedTime( m_checkExtraChapterTimerIndex ) < m_checkExtraChapterTimer )
				{
					TimerManager.instance.setTimerInfo( m_checkExtraChapterTimerIndex, m_checkExtraChapterTimer, m_checkExtraChapterTimer / 2.0f, -1 );
				}
			}
		}
	}
	
	/// <summary>
	/// Timer callback; it polls the server only while the player is on chapter select and
	/// Chapter_02 has a nonzero unlock value.
	/// </summary>
	void CheckExtraNewChapter( object obj )
	{
		if( m_currState == MainMenuState.ChapterSelect && CheckUnlock.instance.Chapter("Chapter_02") != 0 )
		{
			ServerSessionMgr.CheckSystemExtraChapter();
		}
	}
	
	/// <summary>
	/// Reads the first touch only when no purchase, lock, dialog, energy tutorial or touch lock is
	/// active; any of these cancels a drag in progress. After input handling, the camera eases back
	/// to the chosen book.
	/// </summary>
	void UpdateChapterMenu()
	{
		DORTARENTouch touch;
		if( !PurchaseManager.IsBuying() && !m_lockControl && !DialogSystem.AnyDialogExist() 
		&& DORTARENControl.touches.TryGetValue( 0, out touch ) && !m_isEnergyTutorial && !touch.locked )
		{
			Ray ray = m_cameraChapterSelect.camera.ScreenPointToRay( new Vector3( touch.position.x, touch.position.y, 0.0f ) );
			
			if( touch.phase == TouchPhase.Began )
			{
				RaycastHit dragHit;
				// A drag starts only when the touch hits the drag collider within 100 units.
				if( m_chapterDragCollider.Raycast( ray, out dragHit, 100.0f ) )
				{
					m_dragBeginTouchPos = dragHit.point;
					m_dragBeginCameraPos = m_mainCamera.position;
					
					m_chapterDragging = true;
					
					m_clickDisable = false;
				}
			}
			else if( m_chapterDragging && touch.phase == TouchPhase.Moved )
			{
				// The plane passes through the collider and faces its forward axis, so finger
				// movement maps to world x on it.
				Plane dragPlane = new Plane( m_chapterDragCollider.transform.forward, m_chapterDragCollider.transform.position );
				
				float rayCastDist;
				if( dragPlane.Raycast( ray, out rayCastDist ) ) 
				{
					Vector3 curPoint = ray.GetPoint( rayCastDist );
					Vector3 targetCam = m_dragBeginCameraPos;
					// The camera moves opposite to the finger, so the row follows the finger.
					targetCam.x += m_dragBeginTouchPos.x - curPoint.x;

					if( !m_clickDisable )
					{
						if( ( m_dragBeginTouchPos - curPoint ).magnitude > 0.5f )
						{
							m_clickDisable = true;
						}
					}

					if( m_chapterBook.Length > 0 )
					{
						// Past either end, the overshoot is reduced to its square root: a pull 4
						// units left of book 0 moves the camera only 2 units past it.
						if( targetCam.x < m_chapterBook[ 0 ].transform.position.x )
						{
							float disDist = m_chapterBook[ 0 ].transform.position.x - targetCam.x;
							float moveDist = Mathf.Sqrt( Mathf.Abs( disDist ) );
							
							targetCam.x = m_chapterBook[ 0 ].transform.position.x - moveDist;
							m_currLookChapter = 0;
						}
						else if( targetCam.x > m_chapterBook[ m_chapterBook.Length - 1 ].transform.position.x )
						{
							float disDist = m_chapterBook[ m_chapterBook.Length - 1 ].transform.position.x - targetCam.x;
							float moveDist = Mathf.Sqrt( Mathf.Abs( disDist ) );
							
							targetCam.x = m_chapterBook[ m_chapterBook.Length - 1 ].transform.position.x + moveDist;
							m_currLookChapter = m_chapterBook.Length - 1;
						}
						else
						{
							// Rounds to the nearest book: with spacing 5, x = 7.4 gives 9.9 / 5 =
							// 1.98, which is book 1, and x = 7.6 gives 10.1 / 5 = 2.02, which is
							// book 2.
							m_currLookChapter = ( int ) ( ( targetCam.x + m_bookDistance / 2.0f ) / m_bookDistance );
						}
					}
					
					m_mainCamera.position = targetCam;
				}
			}
			else if( touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled )
			{
				// Keeps the anchor at the released camera pose; its x is re-aligned to a book
				// below when a drag was active.
				m_cameraChapterSelect.position = m_mainCamera.position;

				if( m_chapterDragging )
				{
					m_chapterDragging = false;
					
					if( !m_clickDisable )
					{
						int tempLookChapter = -1;
						
						Plane dragPlane = new Plane( m_chapterDragCollider.transform.forward, m_chapterDragCollider.transform.position );
						float rayCastDist;
						if( dragPlane.Raycast( ray, out rayCastDist ) ) 
						{
							Vector3 curPoint = ray.GetPoint( rayCastDist );
							// The int cast truncates toward zero, so a tap at x = -3 gives (-0.5)
							// / 5 = -0.1, which is book 0; x below -2.5 gives -1 or less and is
							// rejected.
							tempLookChapter = ( int ) ( ( curPoint.x + m_bookDistance / 2.0f ) / m_bookDistance );
							if( tempLookChapter < 0 || tempLookChapter >= m_chapterBook.Length )
							{
								tempLookChapter = -1;
							}
						}
						
						// A tap on the book already in focus acts on it, and a tap on another book
						// only moves the focus there.
						if( tempLookChapter == m_currLookChapter )
						{
							m_bDidControl = true;
							
							if( CurrChapterName() == "Chapter_01")
							{
								EventManager.Broadcast("SendClickLog", this.gameObject, true, "Click-Firstbook");
							}

							// The last book only shows the coming-soon panel, and input locks only
							// when a listener accepts the broadcast.
							if( tempLookChapter == m_chapterBook.Length - 1 )
							{
								
								if( EventManager.Broadcast( "SpawnComingSoonPanel", gameObject, true ) )
								{
									EventManager.Broadcast( "MainMenuLocker", gameObject, true );
									m_lockControl = true;
								}
							}
							else
							{
								// Unlock value 2 jumps into the book, 1 allows unlocking through
								// friends or the unlock panel, and any other value shows the
								// locked-chapter panel.
								int unlock = CheckUnlock.instance.Chapter( CurrChapterName() );
								
								if( unlock == 2 )
								{
									EventManager.Broadcast( "MainMenuLocker", gameObject, true );
									EventManager.Broadcast( "EnergyAddLocker", gameObject, true );
									
									EventManager.SendObjectEvent( m_chapterBook[ tempLookChapter ], "PlayJumpBookAnim", gameObject, true );
									EventManager.SendObjectEvent( m_chapterBook[ tempLookChapter ], "ShowEffectJumpIn", gameObject, true );
									
									EventManager.SendObjectEvent( this.gameObject, "AudioUI_ButtonClick", this.gameObject, true );
								}
								else if( unlock == 1 )
								{
									int saveUnlockCount = SaveSlot.instance.GetNumUnlockChapterRecords( CurrChapterName() );
									
									Debug.Log("Chapter: " + (m_currLookChapter + 1));
									Debug.Log("Unlocks: " + saveUnlockCount );
									
									// Three or more recorded friend ids unlock the chapter
									// immediately, without a panel.
									if( saveUnlockCount >= 3 )
									{
										Debug.Log("UNLOCK_CHAPTER_FBIDs >= 3!!!");
										if (CheckUnlock.instance.Chapter (CurrChapterName ()) != 2)
											APAnalytics.LogUnlockChapter(CurrChapterName(), "Facebook");
										UnlockChapter( CurrChapterName() );
									}
									else
									{	
										if( EventManager.Broadcast( "SpawnUnlockPanel", gameObject, true ) )
										{
											EventManager.Broadcast( "MainMenuLocker", gameObject, true );
											m_lockControl = true;
										}
										
										EventManager.SendObjectEvent( this.gameObject, "AudioUI_ButtonClick", this.gameObject, true );
									}
								}
								else
								{
									if( EventManager.Broadcast( "SpawnLockChapterPanel", gameObject, true ) )
									{
										EventManager.Broadcast( "MainMenuLocker", gameObject, true );
										m_lockControl = true;
									}
									
									EventManager.SendObjectEvent( this.gameObject, "AudioUI_Lock", this.gameObject, true );
								}
							}
						}
						else if( tempLookChapter != -1 )
						{
							m_currLookChapter = tempLookChapter;
						}
					}
					
					// Aligns the anchor to the chosen book and starts the snap-back from the
					// released camera position.
					Vector3 targetCam = m_cameraChapterSelect.transform.position;
					targetCam.x = m_currLookChapter * m_bookDistance;
					m_cameraChapterSelect.transform.position = targetCam;
					
					m_fixChapterFrom = m_mainCamera.transform.position;
					m_cameraFixTimer = 0.0f;
					m_fixChapterCamera = true;
				}
			}
		}
		else
		{
			m_chapterDragging = false;
		}
		
		if( !m_chapterDragging && m_fixChapterCamera )
		{
			m_cameraFixTimer += Time.deltaTime;
			if( m_cameraFixTimer >= m_changeStateTaketime )
			{
				m_fixChapterCamera = false;
			}
			
			// The phase runs from 0 to m_changeStateTaketime through the same curve used for state
			// flights.
			float translatePhase = m_cameraFixTimer / m_changeStateTaketime;
			m_mainCamera.transform.position = Vector3.Lerp( m_fixChapterFrom, m_cameraChapterSelect.transform.position,
				m_camTransCurve.Evaluate( translatePhase ) );
		}
	}
	
	/// <summary>
	/// Set by any chapter interaction, book change or map exit; if it is still false after 4
	/// seconds in chapter select, the touch hint appears.
	/// </summary>
	bool m_bDidControl = false;
	float m_touchHintTimer = 0.0f;

	/// <summary>
	/// Marks a flight that, on arrival, continues to the book's near camera as a second leg.
	/// </summary>
	bool m_bSpecialTranslate = false;
	float m_unlockChapTimer = 0.0f;
	bool m_unlockChapState = false;
	/// <summary>
	/// True while any tutorial runs, any of the listed UI panels exists or a purchase is in
	/// progress.
	/// </summary>
	bool CheckBackButtonLock()
	{
		bool isLock = m_isExtraStageTutorial || m_isEnergyTutorial || m_isAvatarTutorial
			|| UISystem.GetObject("StageInfoPanel2") != null || UISystem.GetObject("StageInfoPanel_ExtraStage") != null
			|| UISystem.GetObject("GetCoinPanel") != null || UISystem.GetObject("GetEnergyPanel") != null
			|| UISystem.GetObject("LeaderboardPanel_ExtraStage") != null || PurchaseManager.IsBuying() == true;
		return isLock;
	}

	/// <summary>
	/// Frozen while a map fade is pending; otherwise it advances the camera flight, or, when no
	/// flight is running, handles the unlock delay and per-state input.
	/// </summary>
	void UpdateState()
	{
		if( m_fadeOutDelay )
			return;
		
		m_stateTimer += Time.deltaTime;
		
		if( m_bTranslating )
		{
			// With a take time of 0.5 and a timer of 0.25 the phase is 0.5, and position, rotation
			// and field of view all use the curve value at that phase.
			float translatePhase = m_stateTimer / m_translateTaketime;
			m_mainCamera.position = Vector3.Lerp( m_prevCameraPos, m_targetCameraPos, m_camTransCurve.Evaluate( translatePhase ) );
			m_mainCamera.rotation = Quaternion.Lerp( m_prevCameraRot, m_targetCameraRot, m_camTransCurve.Evaluate( translatePhase ) );
			m_mainCamera.camera.fieldOfView = Mathf.Lerp( m_prevCameraFoV, m_targetCameraFoV, m_camTransCurve.Evaluate( translatePhase ) );
			
			if( m_stateTimer >= m_translateTaketime )
			{
				if( m_bSpecialTranslate )
				{
					// The second leg starts from the pose reached so the camera does not jump, and
					// it resets the timer with the default duration.
					m_translateTaketime = m_changeStateTaketime;
					
					Camera targetCam = m_chapterBook[ m_currLookChapter ].GetComponent< BookChapterInit >().m_cameraNear;
					m_targetCameraPos = targetCam.transform.position;
					m_targetCameraRot = targetCam.transform.rotation;
					m_targetCameraFoV = targetCam.fieldOfView;

					m_prevCameraPos = m_mainCamera.position;
					m_prevCameraRot = m_mainCamera.rotation;
					m_prevCameraFoV = m_mainCamera.camera.fieldOfView;
					m_stateTimer = 0.0f;
					
					m_bSpecialTranslate = false;
				}
				else
				{
					m_bTranslating = false;
					FinishTranslate();
				}
			}
		}
		else
		{
			//book jump in/out time escapement
			if( m_unlockChapState )
			{
				// After 8 seconds this broadcasts every frame until EventJumpIntoBookEnd clears
				// m_unlockChapState, which it does only in ChapterSelect.
				m_unlockChapTimer += Time.deltaTime;
				if( m_unlockChapTimer > m_unlockChapTaketime )
				{
					EventManager.Broadcast( "JumpIntoBookEnd", gameObject, true );
				}
			}
			
			switch( m_currState )
			{
			case MainMenuState.ChapterSelect:
				m_touchHintTimer += Time.deltaTime;
				
				UpdateChapterMenu();
				
				// The hint shows once, at most, because m_bDidControl is set either way; it is
				// skipped during the energy tutorial.
				if( !m_bDidControl && m_touchHintTimer >= 4.0f )
				{
					if( !m_isEnergyTutorial )
					{
						EventManager.Broadcast( "LoadHintTouchBook", gameObject, true );
					}
					
					m_bDidControl = true;
				}
				break;
			case MainMenuState.TitleScreen:
				break;
			case MainMenuState.EnergyBook:
				break;
			case MainMenuState.MapSelect:
				break;
			case MainMenuState.AvatarStore:
				break;
			default:
				break;
			}
		}
	}
	
	/// <summary>
	/// Enabling happens after the wait in every case; disabling happens only if the menu is still
	/// in ExtraStage or AvatarStore, so leaving within the delay keeps the main camera on.
	/// </summary>
	IEnumerator SwitchMainCameraEnable( bool onOff, float waitForSeconds )
	{
		if( onOff )
		{
			yield return new WaitForSeconds( waitForSeconds );
			m_mainCamera.camera.enabled = true;
		}
		else
		{
			yield return new WaitForSeconds( waitForSeconds );
			if( m_currState == MainMenuState.ExtraStage || m_currState == MainMenuState.AvatarStore )
				m_mainCamera.camera.enabled = false;
		}
	}
	
	// Update is called once per frame
	void Update ()
	{
		// State runs first so a chapter change from this frame's drag starts the book scaling in
		// the same frame.
		UpdateState();
		
		UpdateBook();
	}
}
