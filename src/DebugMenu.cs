/*
 * Runs a developer overlay that Backspace or a three-finger tap near the top edge shows or hides,
 * and that destroys itself at startup in release mode. While it is shown, EnterDebugMenu pauses
 * time under the "DebugMenu" key and deactivates the drag collider and puzzle objects, and OnGUI
 * redraws a title bar, tab toggles, a scrolling panel of sections and a message log. Update and
 * OnGUI share menuScrollPos, so a touch drag or fling in Update moves the same scroll view the GUI
 * draws. Most buttons broadcast EventManager events or call static managers directly, and the
 * static log m_debugMessage can be filled from anywhere through AddDebugMessage.
 */
using UnityEngine;
using System;
using System.Collections;
using System.IO;
using System.Collections.Generic;
using Telmeno;
using TLKTime;
using System.Net;
using System.Text;

/// <summary>
/// Unity calls Awake, then Start, then Update every frame and OnGUI for each GUI event. Update's
/// touch tests read windowRect and listSize, which only OnGUI sets, so they stay zero until the
/// first OnGUI after the menu opens.
/// </summary>
public class DebugMenu : MonoBehaviour
{
	/// <summary>
	/// EnterDebugMenu broadcasts this event name with the open or closed state as its flag, so
	/// listeners can lock input while the menu is up.
	/// </summary>
	public static string debugMenuLocker = "DebugMenuLocker";
	/// <summary>
	/// Forwards to a static store, so every instance sees the same value and the "Release Toggle"
	/// button changes it at runtime. Once it is true, AddDebugMessage drops new messages.
	/// </summary>
	public static bool isRelease
	{
		get { return DebugMenuIsRelease.isRelease; }
		set { DebugMenuIsRelease.isRelease = value; }
	}

	void Awake()
	{
		// Destroy(this) removes only this component and not its GameObject, which stops all later
		// Update and OnGUI calls for the menu.
		if (isRelease)
			Destroy(this);
	}

	/// <summary>
	/// Toggles a pause under the same "DebugMenu" key that EnterDebugMenu uses, and mirrors the
	/// state into TimeManager.debugPause.
	/// </summary>
	void DebugPause()
	{
		if (TimeManager.IsPausedBy("DebugMenu"))
		{
			TimeManager.debugPause = false;
			TimeManager.Unpause("DebugMenu");
		}
		else
		{
			TimeManager.debugPause = true;
			TimeManager.Pause("DebugMenu");
		}
		
	}

	/// <summary>
	/// Fling speed in pixels per second, set when a drag ends and read by the inertia step in
	/// Update. Zero means no fling is running.
	/// </summary>
	private float scrollVelocity;
	/// <summary>
	/// Time.time at which the last fling began, used as the origin of the decay fraction.
	/// </summary>
	private float timeTouchPhaseEnded;
	/// <summary>
	/// Row count that caps TouchToRowIndex and sets the far scroll bound in the inertia step.
	/// </summary>
	private int numRows;
	/// <summary>
	/// Set in Start to half the screen width minus 40 by a tenth of the height. On a 1280x720
	/// screen that gives 600 by 72.
	/// </summary>
	private Vector2 rowSize;
	private Vector2 listSize;
	/// <summary>
	/// Rebuilt at the end of each OnGUI as the screen inset by windowMargin on every side. On
	/// 1280x720 that gives x 320, y 180, width 640, height 360.
	/// </summary>
	private Rect windowRect;
	/// <summary>
	/// A quarter of the screen on each axis, for example 320 by 180 on 1280x720.
	/// </summary>
	private Vector2 windowMargin;
	/// <summary>
	/// Inset of the touch list inside windowRect. With 10 pixels per side, listSize on 1280x720
	/// becomes 620 by 340.
	/// </summary>
	private Vector2 listMargin;

	private bool stepNext = false;

	void Start()
	{
		// Screen.width and Screen.height are ints, so the divisions truncate. A width of 1281
		// gives 640 - 40 = 600.
		rowSize = new Vector2(Screen.width / 2 - 40, Screen.height / 10);
		windowMargin = new Vector2(Screen.width / 4, Screen.height / 4);
		listMargin = new Vector2(10, 10);
	}

	void Update()
	{
		// The keyboard shortcut works on desktop, and the touch gesture below can also set the
		// trigger.
		bool trigger = Input.GetKeyDown(KeyCode.Backspace);

		// The gesture needs exactly three touches. Four or more never open or close the menu.
		if (Input.touchCount == 3)
		{
			bool threeFingersOnTop = true;
			bool phaseEnded = false;
			
			foreach (Touch touch in Input.touches)
			{
				// Touch y starts at the bottom of the screen, so the ratio must be above 5/6,
				// which means the top sixth. On a 720-pixel screen each finger needs y > 600.
				threeFingersOnTop &= ((touch.position.y / Screen.height) > (1.0f / 6.0f * 5.0f));
				// The toggle happens when any finger lifts or is cancelled this frame, so the menu
				// flips once when the gesture ends rather than every frame it is held.
				phaseEnded |= (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled);
			}
			if (threeFingersOnTop && phaseEnded) trigger = true;
		}

		if (trigger)
		{
			// This flips the shared static and then applies pausing and object deactivation, the
			// same pair of steps the Close button runs.
			isShow = !isShow;
			EnterDebugMenu(isShow);
		}

		if (isShow)
		{
			// Only a single touch selects or drags. Any other count falls through to the inertia
			// branch.
			if (Input.touchCount == 1)
			{
				Touch touch = Input.touches[0];
				
				bool isInsideList = IsTouchInsideList(touch.position);
				
				// A touch that begins inside the list picks a row and stops any fling still
				// running.
				if (touch.phase == TouchPhase.Began && isInsideList)
				{
					selected = TouchToRowIndex(touch.position);
					scrollVelocity = 0.0f;
				}
				else if (touch.phase == TouchPhase.Canceled || !isInsideList)
				{
					// This check comes before the Moved branch, so a drag that leaves the list
					// clears the selection and stops scrolling the content.
					selected = -1;
				}
				else if (touch.phase == TouchPhase.Moved && isInsideList)
				{
					// Dragging drops the selection so that lifting the finger afterwards scrolls
					// instead of selecting. Touch y grows upward while GUI y grows downward, which
					// is why y is added and x subtracted to make the content follow the finger,
					// amplified six and twelve times.
					selected = -1;
					// Scroll
					menuScrollPos.y += touch.deltaPosition.y * 6;
					menuScrollPos.x -= touch.deltaPosition.x * 12;
				}
				else if (touch.phase == TouchPhase.Ended)
				{
					// Only a touch that began on a row and stayed in the list without moving
					// reaches this branch, and it just logs the row.
					if (selected > -1 && isInsideList)
					{
						Debug.Log("Player selected row " + selected);
					}
					else
					{
						// The fling speed is the last frame's movement over its duration,
						// truncated to an int. For example, 30 pixels in 0.016 s gives 1875. The x
						// check runs second, so it overrides y when both moved 10 or more pixels.
						if (Mathf.Abs(touch.deltaPosition.y) >= 10.0f)
							scrollVelocity = (int)(touch.deltaPosition.y / touch.deltaTime);
						if (Mathf.Abs(touch.deltaPosition.x) >= 10.0f)
							scrollVelocity = (int)(touch.deltaPosition.x / touch.deltaTime);

						// This records when the fling started, which is the origin of the decay
						// fraction t in the inertia branch.
						timeTouchPhaseEnded = Time.time;
					}
				}
			}
			else
			{
				// With no touch, or more than one, the selection clears and any fling coasts.
				selected = -1;
				if (scrollVelocity != 0.0f)
				{
					// slow down over time
					float t = (Time.time - timeTouchPhaseEnded) / inertiaDuration;
            
					// reached top or bottom - reverse
					
					if (menuScrollPos.y <= 0.0f || menuScrollPos.y >= (numRows * rowSize.y - listSize.y))
						scrollVelocity = -scrollVelocity;
					// The vertical bounds run from 0 to numRows * rowSize.y - listSize.y. Each
					// test that matches flips the velocity's sign.
					if (menuScrollPos.x >= 0.0f || menuScrollPos.x <= (numRows * rowSize.x - listSize.x))
						scrollVelocity = -scrollVelocity;
			
					// This version is framerate dependent
					float sd = Mathf.Lerp(scrollVelocity, 0, t);
					// Actually move the list here
					menuScrollPos.y += sd * Time.deltaTime;
					// The same decayed speed moves both axes, in the same directions the drag
					// branch uses.
					menuScrollPos.x -= sd * Time.deltaTime;
					// After the full duration the fling ends, so this branch stops running until
					// the next flick.
					if (t >= 1.0f)
						scrollVelocity = 0.0f;
				}
				
				
			}
		}
	}
	/// <summary>
	/// Static, so OnGUI, Update and any other code read one shared visibility flag.
	/// </summary>
	public static bool isShow = false;

	/// <summary>
	/// Stage names set in the inspector appear as quick-pick buttons in the Stage section. A null
	/// or empty array shows none.
	/// </summary>
	public string[] debugStages;

	/// <summary>
	/// Row index under the current touch, with -1 meaning no selection.
	/// </summary>
	private int selected = -1;

	private bool IsTouchInsideList(Vector2 touchPos)
	{
		// This flips y from touch space, where the origin is at the bottom, into GUI space, where
		// it is at the top. With the 1280x720 values the rect is (330, 190, 620, 340), so touch
		// (400, 300) becomes (400, 420) and lies inside.
		Vector2 fingerPos = new Vector2(touchPos.x, Screen.height - touchPos.y);
		Rect r = new Rect(listMargin.x + windowRect.x, listMargin.y + windowRect.y, listSize.x, listSize.y);
		return r.Contains(fingerPos);
	}

	/// <summary>
	/// The row comes from the GUI-space y plus the scroll offset, minus the window and list top
	/// margins, divided by row height and capped at numRows. For example, touch y 500 on a
	/// 720-pixel screen gives 220 + 0 - 180 - 10 = 30, and 30 / 72 truncates to row 0. A negative
	/// result such as -30 also truncates toward zero, giving row 0.
	/// </summary>
	private int TouchToRowIndex(Vector2 touchPos)
	{
		float y = Screen.height - touchPos.y;
		
		#region Adjusting height
		
		// add scroll position
		y += menuScrollPos.y;
		
		// subtract list offset from list position
		y -= (windowMargin.y);
		
		// subtract top margin
		y -= listMargin.y;
		
		#endregion
		
		int row = (int)(y / rowSize.y);
		row = Mathf.Min(row, numRows);
		return row;
	}

	/// <summary>
	/// Draws an empty box the size of the screen as a backdrop. OnGUI calls it three times, and
	/// each call stacks another box over the first.
	/// </summary>
	void DrawBG()
	{
		GUILayout.BeginArea(new Rect(0, 0, Screen.width, Screen.height));
		GUILayout.Box(string.Empty, GUILayout.Width(Screen.width), GUILayout.Height(Screen.height));
		GUILayout.EndArea();
	}
	
	/// <summary>
	/// The Close button runs the same toggle as the keyboard or gesture trigger. The build-time
	/// label is skipped on the web player.
	/// </summary>
	void DrawTitle(GUILayoutOption[] layout)
	{
		GUILayout.BeginHorizontal();
		if (GUILayout.Button("Close", layout))
		{
			isShow = !isShow;
			EnterDebugMenu(isShow);
		}
		if (UtilityConfig.instance.isWebPlayer()==false)
			GUILayout.Label(DebugMenuBuildTime.GetScriptBuildDateTime(), layout);
		GUILayout.EndHorizontal();
	}
	
	/// <summary>
	/// The tabs are independent toggles, so several sections can be open at once, stacked in the
	/// order DrawDebugMenu uses.
	/// </summary>
	void DrawTabMenu(GUILayoutOption[] layout)
	{
		GUILayout.BeginHorizontal();
		drawDebugAds = GUILayout.Toggle(drawDebugAds, "Ads", layout);
		drawDebugStage = GUILayout.Toggle(drawDebugStage, "Stage", layout);
		drawDebugCheat = GUILayout.Toggle(drawDebugCheat, "Cheat", layout);
		drawDebugMisc = GUILayout.Toggle(drawDebugMisc, "Misc", layout);
		drawDebugAssets = GUILayout.Toggle(drawDebugAssets, "DetectMemory", layout);
		GUILayout.EndHorizontal();
	}
	
	void DrawAdsMenu(GUILayoutOption[] layout)
	{
		if (drawDebugAds == false) return;
		
		GUILayout.BeginHorizontal();
		if (GUILayout.Button("Show Banner", layout))
		{
			// Payload order is width then height, both boxed ints. Hide Banner sends the same
			// event with false and no payload.
			object[] passObj = new object[2]{bannerWidth, bannerHeight};
			EventManager.Broadcast("Ads-ShowBanner", this, true, null, passObj);
		}
		if (GUILayout.Button("Hide Banner", layout)) EventManager.Broadcast("Ads-ShowBanner", this, false, null);
		
		if (GUILayout.Button("Cache Interstitial", layout)) EventManager.Broadcast("Ads-CacheInterstitial", this, true, null);
		if (GUILayout.Button("Show Interstitial", layout)) EventManager.Broadcast("Ads-ShowInterstitial", this, true, null);
		GUILayout.EndHorizontal();
		
		GUILayout.BeginHorizontal();
		if (GUILayout.Button("ResetDebug", layout)) EventManager.Broadcast("Ads-ResetDebug", this, true, null);
		if (GUILayout.Button("Force Show", layout)) EventManager.Broadcast("Ads-ForceCanShow", this, true, null);
		if (GUILayout.Button("Fake Buyer", layout)) EventManager.Broadcast("Ads-FakeBuyer", this, true, null);
		if (GUILayout.Button("Fake Progress", layout)) EventManager.Broadcast("Ads-FakeProgress", this, true, null);
		GUILayout.EndHorizontal();
		
		GUILayout.BeginHorizontal();
		if (GUILayout.Button("Fake China", layout)) EventManager.Broadcast("Ads-FakeChina", this, true, null);
		// Empty or non-numeric text, or values above 32767, leave the previous value in place.
		short parsedWidth, parsedHeight;
		if (short.TryParse(GUILayout.TextField(bannerWidth.ToString(), layout), out parsedWidth)) bannerWidth = parsedWidth;
		if (short.TryParse(GUILayout.TextField(bannerHeight.ToString(), layout), out parsedHeight)) bannerHeight = parsedHeight;
		GUILayout.EndHorizontal();
	}
	
	void DrawStageMenu(GUILayoutOption[] layout)
	{
		if (drawDebugStage == false) return;
		
		GUILayout.BeginHorizontal();

		if (GUILayout.Button("SaveData", layout))
		{
			// Writes "test" under the key "StageName". The second button of the same label reads
			// that key back and logs it as an error so it stands out in the console.
			SaveSlot.instance.SaveData(SaveSlot.savetype.CURRENT_PLAYING_STAGE2, "test", "StageName");
		}

		if (GUILayout.Button("SaveData", layout))
		{
			Debug.LogError( SaveSlot.instance.GetData(SaveSlot.savetype.CURRENT_PLAYING_STAGE2, "StageName", 0) );
		}

		if (GUILayout.Button("ItemExtra", layout)) EventManager.Broadcast("ItemExtra", gameObject, true, string.Empty);
		GUILayout.EndHorizontal();
		
		GUILayout.BeginHorizontal();
		if (debugStages != null && debugStages.Length > 0)
		{
			foreach(string stage in debugStages)
			{
				if (GUILayout.Button(stage, layout))
				{
					// A quick pick only fills nextStage. The ChangeStage button below performs the
					// load.
					nextStage = stage;
				}
			}
		}
		GUILayout.EndHorizontal();
		
		GUILayout.BeginHorizontal();
		// Loads by scene name. Next and Prev Stage load by build index relative to the current
		// level.
		nextStage = GUILayout.TextField(nextStage, layout);
		if (GUILayout.Button("ChangeStage", layout)) Application.LoadLevel(nextStage);
		if (GUILayout.Button("Next Stage", layout)) Application.LoadLevel(Application.loadedLevel + 1);
		if (GUILayout.Button("Prev Stage", layout)) Application.LoadLevel(Application.loadedLevel - 1);
		GUILayout.EndHorizontal();
		
		GUILayout.BeginHorizontal();
		if (GUILayout.Button("Reset Tower", layout)) ClimbingTower.ResetTower();
		if (GUILayout.Button("Start Climbing", layout)) ClimbingTower.StartClimbingTower();
		if (GUILayout.Button("Reload RandomScene", layout)) RandomStage.ReloadRandomScene();
		if (GUILayout.Button("Get Random Level from Server", layout)) ServerSessionMgr.GetRandomLevel();
		GUILayout.EndHorizontal();
		
		GUILayout.BeginHorizontal();
		chapterName = GUILayout.TextArea(chapterName, layout);
		stageName = GUILayout.TextArea(stageName, layout);
		if (GUILayout.Button("Get Level from Server", layout)) ServerSessionMgr.GetLevel(stageName);
		if (GUILayout.Button("Get Level from Saveslot", layout))
		{
			// Sets currExtraStage before loading ConstructScene. "Get Level from CSV" loads the
			// same scene without setting it.
			GlobalValue.currExtraStage = stageName;
			Application.LoadLevel("ConstructScene");
		}
		GUILayout.EndHorizontal();

		GUILayout.BeginHorizontal();
		// The toggle writes directly into the static server-session flag, so the change takes
		// effect at once.
		ServerSessionMgr.m_bMode = GUILayout.Toggle(ServerSessionMgr.m_bMode, "Extra Stage Mode", layout);
		if (GUILayout.Button("Get LevelList from Server", layout)) ServerSessionMgr.GetLevelList();

		stagePrice = GUILayout.TextArea(stagePrice, layout);
		stageDifficulty = GUILayout.TextArea(stageDifficulty, layout);
		GUILayout.EndHorizontal();
		
		GUILayout.BeginHorizontal();
		if (GUILayout.Button("Upload Level to Server", layout)) PuzzleGameF.Instance.UploadLevelToServer(chapterName, stageName, stagePrice, stageDifficulty);
		if (GUILayout.Button("Upload Extra ++", layout))
		{
			PuzzleGameF.Instance.UploadLevelToServer(chapterName, stageName, stagePrice, stageDifficulty);

			// After uploading, this advances the stage number. "Extra05-01" becomes "Extra05-02"
			// and "Extra05-09" becomes "Extra05-10". A name with no '-' or a non-numeric second
			// part is left as is, and parts after the second are dropped.
			string[] ss = stageName.Split(new char[] { '-' }, StringSplitOptions.RemoveEmptyEntries);
			if (ss.Length > 1)
			{
				int stageid = -1;
				if (int.TryParse(ss[1], out stageid))
				{
					stageid++;
					// The {1:00} format pads to at least two digits, so 7 becomes "07" while 100
					// stays "100".
					stageName = string.Format("{0}-{1:00}", ss[0], stageid);
				}
			}
		}
		if (GUILayout.Button("Get Level from CSV", layout)) Application.LoadLevel("ConstructScene");
		if (GUILayout.Button("Save Level to CSV", layout)) PuzzleGameF.Instance.WriteStageToCSV();
		GUILayout.EndHorizontal();

		GUILayout.BeginHorizontal();
		if (GUILayout.Button("Stage Editor", layout)) Application.LoadLevel("EditStage");
		editorLevelToGetFromServer = GUILayout.TextArea(editorLevelToGetFromServer, layout);
		if (GUILayout.Button("Get Editor Level from Server", layout)) ServerSessionMgr.GetEditLevel(editorLevelToGetFromServer);
		if (GUILayout.Button("Upload Editor Level to Server", layout)) PuzzleEditor.Instance.SaveMapToServer();
		GUILayout.EndHorizontal();
	}

	void DrawCheatMenu(GUILayoutOption[] layout)
	{
		if (drawDebugCheat == false) return;
		
		GUILayout.BeginHorizontal();
		// A static flag that the Unlock All toggle writes every GUI pass.
		bUnlockAllLevel = GUILayout.Toggle( bUnlockAllLevel, "Unlock All", layout );
		// The label truncates the multiplier to an int, while the slider sets any float from 1 to
		// 1000.
		GUILayout.Label("GrowSpd(" + ((int)GlobalValue.growSpeedMultiply).ToString() + "x)", layout);
		GlobalValue.growSpeedMultiply = GUILayout.HorizontalSlider(GlobalValue.growSpeedMultiply, 1.0f, 1000.0f, layout);
		GUILayout.EndHorizontal();

		GUILayout.BeginHorizontal();
		if (GUILayout.Button("Energy Empty", layout)) EnergyManager.SetCurrEnergy(0);
		if (GUILayout.Button("Energy 999", layout)) EnergyManager.SetCurrEnergy(999);
		if (GUILayout.Button("Energy Tutorial", layout)) MainMenuSystem.ActivateLowEnergyTutorial(this);
		GUILayout.EndHorizontal();

		GUILayout.BeginHorizontal();
		if (GUILayout.Button("Get Hint", layout)) EventManager.Broadcast("AddHints", gameObject, true, string.Empty);
		if (GUILayout.Button("Get Arrow", layout)) EventManager.Broadcast("AddArrows", gameObject, true, string.Empty);
		if (GUILayout.Button("Get Money", layout)) MoneyMgr.Add("1000", MoneyType.SYSTEM, true);
		GUILayout.EndHorizontal();

		GUILayout.BeginHorizontal();
		// Empty or non-numeric text in the field leaves the previous value in place.
		int parsedStar;
		if (int.TryParse(GUILayout.TextField(setStar.ToString(), layout), out parsedStar)) setStar = parsedStar;
		if (GUILayout.Button("Set Total Star", layout))
		{
			int result = LevelInfoManager.instance.SetPlayerTotalStar(setStar);
		}
		GUILayout.EndHorizontal();

		GUILayout.BeginHorizontal();
		// The cheat command text is sent as-is inside a UCheat message.
		CheatCmd = GUILayout.TextArea(CheatCmd, layout);
		if(GUILayout.Button("Run Cheat", layout))
		{
			UCheat cheat = new UCheat();
			cheat.m_sCheat = CheatCmd;
			cheat.Send(null);
		}
		GUILayout.EndHorizontal();

		GUILayout.BeginHorizontal();
		// Delete mySelf wipes every PlayerPrefs key. Reset Data reads GUID first and writes it
		// back after the wipe, so the device identity survives.
		if (GUILayout.Button("Delete mySelf", layout)) PlayerPrefs.DeleteAll();
		if (GUILayout.Button("Reset Data", layout))
		{
			string guid = PlayerPrefs.GetString("GUID");
			PlayerPrefs.DeleteAll();
			PlayerPrefs.SetString("GUID", guid);
		}
		if (GUILayout.Button("Clear All LevelData", layout))
		{
			//send a cheat that all stage finished
			UCheat cheat = new UCheat();
			// The stage-clear cheat goes out before the local wipe. CurrSaveSlot and GUID are read
			// before DeleteAll and restored after it, then the slot data is cleared and
			// "SetCompletement" is broadcast.
			cheat.m_sCheat = "stage clear";
			cheat.Send(null);
			
			string guid = PlayerPrefs.GetString("GUID");
			string currSaveSlotKey = PlayerPrefs.GetString("CurrSaveSlot");
			PlayerPrefs.DeleteAll();
			PlayerPrefs.SetString("CurrSaveSlot", currSaveSlotKey);
			PlayerPrefs.SetString("GUID", guid);
			SaveSlot.instance.ClearSlotData();
			EventManager.Broadcast("SetCompletement", this, true, null);
		}
		GUILayout.EndHorizontal();
		
		GUILayout.BeginHorizontal();
		if (GUILayout.Button("Send Cdkey", layout)) ServerSessionMgr.Cdkey("12208559");
		if (GUILayout.Button("Send ExtraRank", layout)) ServerSessionMgr.GetFriendScoreInExtra();
		if (GUILayout.Button("Send Avatar", layout)) ServerSessionMgr.UploadAvatar();
		if (GUILayout.Button("Send Check Extra", layout)) ServerSessionMgr.CheckSystemExtraChapter();
		
		if (GUILayout.Button("mark DLevelList", layout))
		{
			#region parsing ext json test
			// Reads ExtraChapter01.json from the local JSON folder line by line, joins the lines
			// without newlines, and parses the result as an ArrayList for ParseExtraChapterData.
			// If Parse returns something other than an ArrayList, `as` leaves data null.
			System.Text.StringBuilder v = new System.Text.StringBuilder();

			string filename = "ExtraChapter01.json";
			string FilePath = UtilityConfig.instance.jsonDataPathLocal;
			FilePath = Path.Combine(FilePath, filename);

			StreamReader reader = null;
			try
			{
				reader = File.OpenText(FilePath);
				string line;
				while ((line = reader.ReadLine()) != null)
				{
					v.Append(line);
				}
				ServerSessionMgr.ParseExtraChapterData(new DLevelList()
				{
					data = fastJSON.JSON.Instance.Parse(v.ToString()) as System.Collections.ArrayList
				}, false);
			}
			catch (Exception) { Debug.Log("aa error"); }
			// Any exception, such as a missing file or bad JSON, only logs a message. The reader
			// is closed afterwards whether or not the parse succeeded.
			if (reader != null) { reader.Close(); reader.Dispose(); }
			#endregion
		}
		GUILayout.EndHorizontal();
		
		GUILayout.BeginHorizontal();
		if (GUILayout.Button("Level UP", layout)) 
		{
			// The level is read with a default of 1. At level 50 or above the method returns
			// without changing anything.
			int currLevel = Convert.ToInt32(SaveSlot.instance.GetData(SaveSlot.savetype.LEVEL, string.Empty, 1));
			
			if(currLevel >= 50) return;
			
			// Writes the next level's EXP threshold as the total score, then broadcasts AddEXP so
			// listeners pick it up. For example, at level 3 it writes the EXP threshold of level
			// 4.
			int nextLevelEXP = EXPInfoManager.instance.GetEXPInfo(currLevel + 1).levelEXP;
			SaveSlot.instance.SaveData(SaveSlot.savetype.TOTAL_HIGH_SCORE, nextLevelEXP, null);
			EventManager.Broadcast("AddEXP", gameObject, true, string.Empty);
		}
		GUILayout.EndHorizontal();

		GUILayout.BeginHorizontal();
		if (GUILayout.Button("Buy Now", layout)) EventManager.Broadcast("BuyNow", gameObject, true, string.Empty);
		// The hat index travels as the string payload "0", "1" or "2".
		if (GUILayout.Button("Hat A", layout)) EventManager.Broadcast("ChangeAvatarHat", gameObject, true, "0");
		if (GUILayout.Button("Hat B", layout)) EventManager.Broadcast("ChangeAvatarHat", gameObject, true, "1");
		if (GUILayout.Button("Hat C", layout)) EventManager.Broadcast("ChangeAvatarHat", gameObject, true, "2");
		GUILayout.EndHorizontal();
		
		GUILayout.BeginHorizontal();
		if (GUILayout.Button("AnimUnlock", layout))
		{
			// The event goes only to the Chapter_02 object, and only if an active object of that
			// name exists.
			GameObject tmpCh2 = GameObject.Find("Chapter_02");
			if(tmpCh2 != null)
			{
				EventManager.SendObjectEvent(tmpCh2, "AnimUnlock", this, true, null);
			}
		}
		if (GUILayout.Button("FakeChapter02Unlock", layout)) AddFakeKey("Chapter_02");
		if (GUILayout.Button("FakeChapter03Unlock", layout)) AddFakeKey("Chapter_03");

		if (GUILayout.Button("ResetPurchaseRecordStatus", layout))
		{
			SaveSlot.instance.ResetPurchaseRecordStatus();
		}
		GUILayout.EndHorizontal();

		GUILayout.BeginHorizontal();
		if (GUILayout.Button("Win", layout))
		{
			// Wins by broadcasting the current puzzle's end-state event name. A missing or
			// destroyed puzzle converts to false, so an empty event name is broadcast instead.
			string gameStateEnd = PuzzleGameD.s_PuzzleGame ? PuzzleGameD.s_PuzzleGame.m_gameStateEnd : string.Empty;
			EventManager.Broadcast(gameStateEnd, this, true, null);
		}
		testURL = GUILayout.TextField(testURL, layout);
		if (GUILayout.Button("TestURL", layout)) Application.OpenURL(testURL);
		GUILayout.EndHorizontal();
	}
	
	void DrawMiscMenu(GUILayoutOption[] layout)
	{
		if (drawDebugMisc == false) return;
		
		GUILayout.BeginHorizontal();
		GUILayout.Label("ControlFPS(" + Application.targetFrameRate.ToString() + ")", layout);
		// The slider spans 3 to 60 frames per second, and the cast truncates the float.
		Application.targetFrameRate = (int)GUILayout.HorizontalSlider(Application.targetFrameRate, 3, 60, layout);
		// Shader LOD is edited in steps of 20 between 200 and 300, and the label shows it as 0 to
		// 5. For example, LOD 260 gives 260 / 20 = 13, shown as 3.
		GUILayout.Label("ShaderLOD(" + (Shader.globalMaximumLOD / 20 - 10).ToString() + ")", layout);
		Shader.globalMaximumLOD = 20 * (int)GUILayout.HorizontalSlider(Shader.globalMaximumLOD / 20, 10, 15, layout);
		GUILayout.EndHorizontal();
		
		GUILayout.BeginHorizontal();
		GUILayout.Label("Memory Size(" + SystemInfo.systemMemorySize.ToString() + ")", layout);
		GUILayout.EndHorizontal();
		
		GUILayout.BeginHorizontal();
		if (GUILayout.Button("Send Save Slot", layout))
		{
			// The dump is mailed synchronously inside OnGUI, so any failure from
			// SendMailToDevelopers propagates out of this GUI call.
			string dumpstring = SaveSlot.instance.GetDump();
			SendMailToDevelopers(" Save Dump", dumpstring);
		}
		GUILayout.EndHorizontal();
		
		GUILayout.BeginHorizontal();
		// The typed amount goes to MoneyMgr as a string with no parsing here.
		GUILayout.Label("Money:" + MoneyMgr.Get(), layout);
		AddMoney = GUILayout.TextArea(AddMoney, layout);
		if (GUILayout.Button("Add Money", layout)) MoneyMgr.Add(AddMoney, MoneyType.SYSTEM, true);
		if (GUILayout.Button("Sub Money", layout)) MoneyMgr.Sub(AddMoney, MoneyType.SYSTEM, true);
		GUILayout.EndHorizontal();
		
		GUILayout.BeginHorizontal();
		SaveSlotCmd = GUILayout.TextArea(SaveSlotCmd, layout);
		// The text is passed unchanged to the save slot's JSON command runner.
		if (GUILayout.Button("Run Save Slot Cmd", layout)) SaveSlot.instance.RunJsonCmd(SaveSlotCmd);
		GUILayout.EndHorizontal();
		
		GUILayout.BeginHorizontal();
		if (GUILayout.Button("Set Language CHT", layout))
		{
			// Each language button sets the language before broadcasting ChangeLanguage, so
			// listeners read the new value.
			StageManager.instance.language = Language.CHINESE;
			EventManager.Broadcast("ChangeLanguage", this, true, null);
		}
		if (GUILayout.Button("Set Language CHS", layout))
		{
			StageManager.instance.language = Language.CHINESE_SIMP;
			EventManager.Broadcast("ChangeLanguage", this, true, null);
		}
		if (GUILayout.Button("Set Language ENG", layout))
		{
			StageManager.instance.language = Language.ENGLISH;
			EventManager.Broadcast("ChangeLanguage", this, true, null);
		}
		if (GUILayout.Button("Set Language FRN", layout))
		{
			StageManager.instance.language = Language.FRENCH;
			EventManager.Broadcast("ChangeLanguage", this, true, null);
		}
		GUILayout.EndHorizontal();
		
		GUILayout.BeginHorizontal();
		if (GUILayout.Button("Set Language GER", layout))
		{
			StageManager.instance.language = Language.GERMAN;
			EventManager.Broadcast("ChangeLanguage", this, true, null);
		}
		if (GUILayout.Button("Set Language ITA", layout))
		{
			StageManager.instance.language = Language.ITALIAN;
			EventManager.Broadcast("ChangeLanguage", this, true, null);
		}
		if (GUILayout.Button("Set Language POR", layout))
		{
			StageManager.instance.language = Language.PORTUGUESE;
			EventManager.Broadcast("ChangeLanguage", this, true, null);
		}
		if (GUILayout.Button("Set Language SPA", layout))
		{
			StageManager.instance.language = Language.SPANISH;
			EventManager.Broadcast("ChangeLanguage", this, true, null);
		}
		GUILayout.EndHorizontal();
		
		GUILayout.BeginHorizontal();
		if (GUILayout.Button("Set Language JPN", layout))
		{
			StageManager.instance.language = Language.JAPANESE;
			EventManager.Broadcast("ChangeLanguage", this, true, null);
		}
		if (GUILayout.Button("Set Language KOR", layout))
		{
			StageManager.instance.language = Language.KOREAN;
			EventManager.Broadcast("ChangeLanguage", this, true, null);
		}
		if (GUILayout.Button("Set Language RUS", layout))
		{
			StageManager.instance.language = Language.RUSSIAN;
			EventManager.Broadcast("ChangeLanguage", this, true, null);
		}
		GUILayout.EndHorizontal();
		
		GUILayout.BeginHorizontal();
		// These toggles write directly into static server-session flags.
		ServerSessionUpdate.bShowDebug			= GUILayout.Toggle (ServerSessionUpdate.bShowDebug, "Server Debug", layout);
		ServerSessionUpdate.bShowDebugLog		= GUILayout.Toggle (ServerSessionUpdate.bShowDebugLog, "Show DebugLog", layout);
		ServerSessionMgr.m_bEnableLogToServer	= GUILayout.Toggle (ServerSessionMgr.m_bEnableLogToServer, "Log To Server", layout);
		if (GUILayout.Button("sync coin log", layout)) ServerSessionMgr.AsyncLogCoin(null);
		GUILayout.EndHorizontal();
		
		GUILayout.BeginHorizontal();
		if (GUILayout.Button("Facebook Logout", layout)) EventManager.Broadcast("FacebookLogOut", gameObject, true, null);
		if (GUILayout.Button("Reset Http", layout)) ServerSessionMgr.SetErrorState();
		if(GUILayout.Button("set network", layout)) ServerSessionMgr.SetNetworkErrorState();
		if (GUILayout.Button("check network", layout)) HttpHandler.instance.checkNetworkStatus();
		GUILayout.EndHorizontal();
		
		GUILayout.BeginHorizontal();
		if (GUILayout.Button("Show totalExp", layout))
		{
			// Total EXP is stored under TOTAL_HIGH_SCORE, the same entry Level UP writes.
			int totalEXP = Convert.ToInt32(SaveSlot.instance.GetData(SaveSlot.savetype.TOTAL_HIGH_SCORE, null, 0));
			Debug.Log("aa totalEXP: " + totalEXP);
		}
		if (GUILayout.Button("check ServerPost", layout)) ServerSessionMgr.CheckSystemVersion();
		if (GUILayout.Button("Show ServerPost", layout)) EventManager.Broadcast("ServerPostPanel", this, true, null);
		if (GUILayout.Button("Show Leaderboard", layout)) ServerSessionMgr.GetFriendScoreInLevel(APUIGame.s_UIGame.currStageName);
		GUILayout.EndHorizontal();
		
		GUILayout.BeginHorizontal();
		if (GUILayout.Button("Show Fb AppId", layout))
		{
			Debug.Log("aa fb appid: " + FB.AppId);
		}
		GUILayout.EndHorizontal();

		GUILayout.BeginHorizontal();
		// The button is evaluated before the login check, so it is always drawn and only its
		// action depends on being logged in.
		if (GUILayout.Button("Get Req", layout) && FB.IsLoggedIn) FBMgr.instance.GetReq();
		if (GUILayout.Button("Direct Ask_energy Req", layout) && FB.IsLoggedIn)
		{
			string to = "100000000000001";
			FBMgr.instance.SendReq(FBUtil.FB_RequestType.ask_energy, null, to, string.Empty);
		}
		if (GUILayout.Button("Direct Get_energy Req", layout) && FB.IsLoggedIn)
		{
			string to = "100000000000001";
			FBMgr.instance.SendReq(FBUtil.FB_RequestType.energy, null, to, string.Empty);
		}
		if (GUILayout.Button("Direct Get_unlock Req", layout) && FB.IsLoggedIn)
		{
			string to = "100000000000001";
			FBMgr.instance.SendReq(FBUtil.FB_RequestType.unlock, null, to, string.Empty);
		}
		GUILayout.EndHorizontal();

		GUILayout.BeginHorizontal();
		// The override flag and picture path are written straight into FBMgr's statics every pass.
		FBMgr.useOverride = GUILayout.Toggle(FBMgr.useOverride, "Feed Path Override", layout);
		FBMgr.overridePicPath = GUILayout.TextField(FBMgr.overridePicPath, layout);
		if (GUILayout.Button("Feed Dialog", layout) && FB.IsLoggedIn) FBMgr.instance.ShareHighScore();
		if (GUILayout.Button("AskEnergyToFriend", layout)) EventManager.Broadcast("AskEnergyToFriend", gameObject, true, string.Empty);
		GUILayout.EndHorizontal();
		
		GUILayout.BeginHorizontal();
		if (GUILayout.Button("Set Server To Init", layout)) ServerSessionMgr.SetNextState(ServerSessionMgr.ServerSessionState.WAIT_INIT);
		GUILayout.EndHorizontal();
		
		GUILayout.BeginHorizontal();
		fakeBackgroundToggle = GUILayout.Toggle(fakeBackgroundToggle, "Fake Background", layout);
		// The Find runs first, so the button disappears while a copy exists. Instantiate adds
		// "(Clone)" to the prefab's name, which is the name searched here.
		if(GameObject.Find("Hierarchy Objects Toggle(Clone)") == null && GUILayout.Button("Hierarchy Objects Toggle", layout))
			Instantiate(hierarchyObjectsToggle, new Vector3(0, 0, 0), Quaternion.identity);
		if(GUILayout.Button("Exit Cinmatic", layout)) EventManager.Broadcast("ExitCinmaticMode", gameObject, true, string.Empty);
		GUILayout.EndHorizontal();
		
		GUILayout.BeginHorizontal();
		if (GUILayout.Button("UI Toggle", layout)) 
		{
			Camera cam = UICamera.currentCamera;
			if (cam != null)
			{
				// Switches between rendering nothing (mask 0) and only the two named UI layers.
				// The previous mask is not restored. For example, if the layers were 8 and 9, the
				// mask would become 0x300.
				if(cam.cullingMask == (int)0)
					cam.cullingMask = (1 << LayerMask.NameToLayer("UILayer")) | (1 << LayerMask.NameToLayer("GameplayUI"));
				else
					cam.cullingMask = (int)0;
			}
		}
		// Flipping the shared flag stops or resumes AddDebugMessage. The Awake check runs only at
		// startup, so this menu stays alive.
		if(GUILayout.Button("Release Toggle", layout)) isRelease = !isRelease;
		GUILayout.EndHorizontal();

		GUILayout.BeginHorizontal();
		if (GUILayout.Button("AskForReview", layout))
		{
			Debug.Log("askForReview Android");
			EtceteraAndroid.askForReview(1, 0, 1, ConversationTextManager.GetText("ReviewTitle", true), ConversationTextManager.GetText("ReviewMessage", true), false);
		}
		if (GUILayout.Button("ResetReview", layout))
		{
			EtceteraAndroid.resetAskForReview();
		}
		GUILayout.EndHorizontal();

		GUILayout.BeginHorizontal();
		GUILayout.Label("Gretel Upper Costume(" + CostumeExchange.gretelUpperNumber.ToString() + ")", layout);
		// The costume sliders truncate to whole indices, 0 to 8 for Gretel and 0 to 9 for Hansel
		// below.
		CostumeExchange.gretelUpperNumber = (int)GUILayout.HorizontalSlider(CostumeExchange.gretelUpperNumber, 0, 8, layout);
		GUILayout.Label("Gretel Under Costume(" + CostumeExchange.gretelUnderNumber.ToString() + ")", layout);
		CostumeExchange.gretelUnderNumber = (int)GUILayout.HorizontalSlider(CostumeExchange.gretelUnderNumber, 0, 8, layout);
		GUILayout.EndHorizontal();

		GUILayout.BeginHorizontal();
		if(GUILayout.Button("Save Avatar Item", layout))
		{
			SaveSlot.instance.SaveData(SaveSlot.savetype.AVATAR_ITEM, 0, "1052");
		}
		GUILayout.EndHorizontal();

		GUILayout.BeginHorizontal();
		GUILayout.Label("Hansel Upped Costume(" + CostumeExchange.hanselUpperNumber.ToString() + ")", layout);
		CostumeExchange.hanselUpperNumber = (int)GUILayout.HorizontalSlider(CostumeExchange.hanselUpperNumber, 0, 9, layout);
		GUILayout.Label("Hansel Under Costume(" + CostumeExchange.hanselUnderNumber.ToString() + ")", layout);
		CostumeExchange.hanselUnderNumber = (int)GUILayout.HorizontalSlider(CostumeExchange.hanselUnderNumber, 0, 9, layout);
		GUILayout.EndHorizontal();

		GUILayout.BeginHorizontal();
		AvatarStoreSystem.AutoUnloadUnusedAssets =  GUILayout.Toggle(AvatarStoreSystem.AutoUnloadUnusedAssets, "Auto unload unused assets(" + AvatarStoreSystem.AutoUnloadUnusedAssets.ToString() + ")", layout);
		if (GUILayout.Button("Unload Unused Assets", layout))
		{
			Resources.UnloadUnusedAssets();
		}
		GUILayout.EndHorizontal();

		GUILayout.BeginHorizontal();
		// Pool settings are written straight into RecyclePool statics. Trash time is cast to an
		// int on each pass, so fractions are dropped.
		RecyclePool.useRecyclePool = GUILayout.Toggle(RecyclePool.useRecyclePool, "Use recycle pool(" + RecyclePool.useRecyclePool.ToString() + ")", layout);
		GUILayout.Label("Recycle pool size(" + RecyclePool.PoolSize.ToString() + ")", layout);
		RecyclePool.PoolSize = (int)GUILayout.HorizontalSlider(RecyclePool.PoolSize, 0, 100, layout);
		GUILayout.Label("Recycle pool trash time(" + RecyclePool.TrashTime.ToString() + "s)", layout);
		RecyclePool.TrashTime = (int)GUILayout.HorizontalSlider((int)RecyclePool.TrashTime, 0f, 3600f, layout);
		GUILayout.EndHorizontal();

		GUILayout.BeginHorizontal();
		LoadingTips.tapToUpdateTips = GUILayout.Toggle(LoadingTips.tapToUpdateTips, "Tap to update tips(" + LoadingTips.tapToUpdateTips.ToString() + ")", layout);
		GUILayout.EndHorizontal();

		GUILayout.BeginHorizontal();
		PhotoCameraSystem.DisableScreenShot = GUILayout.Toggle(PhotoCameraSystem.DisableScreenShot, "Disable screen shot(" + PhotoCameraSystem.DisableScreenShot.ToString() + ")", layout);
		GUILayout.EndHorizontal();
	}

	// for checking the memory leak
	void DrawDetectMemory(GUILayoutOption[] layout)
	{
		if (drawDebugAssets == false) return;
		
		GUILayout.BeginHorizontal();
		// This flag is passed to each DetectLeaks listing below to choose whether it sends mail.
		mailToDevelopers = GUILayout.Toggle(mailToDevelopers, "Send Mail", layout);
		if (GUILayout.Button("Unload Unused Assets", layout)) Resources.UnloadUnusedAssets();
		if (GUILayout.Button("Mono Garbage Collect", layout)) GC.Collect();
		GUILayout.EndHorizontal();
		
		GUILayout.BeginHorizontal();
		if (GUILayout.Button("List Loaded Textures", layout)) DetectLeaks.ListLoadedTextures(mailToDevelopers);
		if (GUILayout.Button("List Loaded Sounds", layout)) DetectLeaks.ListLoadedAudio(mailToDevelopers);
		if (GUILayout.Button("List Loaded GameObjects", layout)) DetectLeaks.ListLoadedGameObjects(mailToDevelopers);
		if (GUILayout.Button("List Diff Loaded GameObjects", layout)) DetectLeaks.ListDiffLoadedGameObjects(mailToDevelopers);
		GUILayout.EndHorizontal();
	}

	/// <summary>
	/// Sections draw in a fixed order, and each returns at once when its tab toggle is off.
	/// </summary>
	void DrawDebugMenu(GUILayoutOption[] layout, GUILayoutOption[] smallLayout)
	{
		DrawAdsMenu(layout);
		DrawStageMenu(layout);
		DrawCheatMenu(layout);
		DrawMiscMenu(layout);
		DrawDetectMemory(layout);
	}
	
	#region
	// New Variable //
	private Vector2 menuScrollPos = Vector2.zero;
	/// <summary>
	/// Scroll position of the message log, kept separately from menuScrollPos.
	/// </summary>
	private Vector2 msgScrollPos = Vector2.zero;
	/// <summary>
	/// The scroll menu ends and the log area begins at 70% of the screen height.
	/// </summary>
	private float menuPercent = 0.7f;
	
	private Vector2 scrollPos = Vector2.zero;
	private string nextStage = "Stage01-01";
	/// <summary>
	/// The screen is split into 5 button columns and 13 rows. On 1280x720 each button is 256 wide
	/// and about 55.4 high.
	/// </summary>
	private float wSegment = 5, hSegment = 13;
	private string testURL = "http://www.facebook.com/TheLostKidsGame";
	private string AddMoney = string.Empty;
	private string SaveSlotCmd = string.Empty;
	private string CheatCmd = "check checkextrastage";
	
	/// <summary>
	/// A static log shown in the bottom scroll view. AddDebugMessage appends to it, and the Clear
	/// button empties it.
	/// </summary>
	public static string m_debugMessage = string.Empty;
	
	private string levelToUpload = "1";
	private string chapterName = "Extra05";
	private string stageName = "Extra05-01";
	private string stagePrice = "200";
	private string stageDifficulty = "2";
	private string edutorLevelToUpload = "1";
	private string editorLevelToGetFromServer = "1";
	/// <summary>
	/// The seconds a fling takes to decay to zero.
	/// </summary>
	private float inertiaDuration = 5.0f;
	
	private int selectionStageID;
	
	private bool drawDebugStage = false;
	private bool drawDebugAds = false;
	private bool drawDebugCheat = false;
	private bool drawDebugMisc = false;
	private bool drawDebugAssets = false;
	
	/// <summary>
	/// Both start at 0 until edited in the Ads section.
	/// </summary>
	private int bannerWidth, bannerHeight;
	
	public static bool bUnlockAllLevel = false;
	
	public GameObject hierarchyObjectsToggle;
	/// <summary>
	/// Static, so the Fake Background toggle is readable without an instance.
	/// </summary>
	public static bool fakeBackgroundToggle = false;
	public GameObject fakeBackground;
	/// <summary>
	/// Looked up by name on the first EnterDebugMenu call and cached for reactivation.
	/// </summary>
	GameObject dragCollider;
	GameObject puzzleGameF;
	
	// Mail
	private bool mailToDevelopers;
	
	private int setStar = 0;
	#endregion
	
	/// <summary>
	/// Unity can call OnGUI several times a frame. Every style is reassigned on each call, after
	/// GUI.skin = null selects the default skin.
	/// </summary>
	void OnGUI()
	{		
		if (isShow == false) return;
		
		GUI.skin = null;
		// Both heights are a thirteenth of the screen, about 55.4 pixels on a 720-pixel screen.
		float lineHeight = Screen.height / hSegment, smallLineHeight = Screen.height / hSegment, buttonWidth = Screen.width / wSegment;

		// Setting min, max and fixed sizes together with no expansion pins every control to one
		// cell.
		GUILayoutOption[] layout = {
			GUILayout.MaxWidth(buttonWidth), GUILayout.MaxHeight(smallLineHeight), 
			GUILayout.Width(buttonWidth), GUILayout.Height(smallLineHeight), 
			GUILayout.MinWidth(buttonWidth), GUILayout.MinHeight(smallLineHeight),
			GUILayout.ExpandWidth(false), GUILayout.ExpandHeight(false)};
		
		GUILayoutOption[] smallLayout = {
			GUILayout.MaxWidth(buttonWidth), GUILayout.MaxHeight(lineHeight), 
			GUILayout.Width(buttonWidth), GUILayout.Height(lineHeight), 
			GUILayout.MinWidth(buttonWidth), GUILayout.MinHeight(lineHeight),
			GUILayout.ExpandWidth(false), GUILayout.ExpandHeight(false)};
		
		GUI.skin.button.margin = new RectOffset();
		GUI.skin.textField.margin = new RectOffset();
		GUI.skin.textArea.margin = new RectOffset();
		GUI.skin.label.margin = new RectOffset();
		GUI.skin.toggle.margin = new RectOffset();
		GUI.skin.horizontalSlider.margin = new RectOffset();
		GUI.skin.verticalSlider.margin = new RectOffset();
		GUI.skin.horizontalScrollbar.margin = new RectOffset();
		GUI.skin.verticalScrollbar.margin = new RectOffset();
		
		// Integer division gives 20 points on a 720-pixel screen.
		int fontSize = Screen.height / 35;
		GUI.skin.button.fontSize = fontSize;
		GUI.skin.button.normal.textColor	= Color.white;
		GUI.skin.button.alignment			= TextAnchor.MiddleCenter;
		GUI.skin.button.wordWrap			= true;
		GUI.skin.button.padding				= new RectOffset();
		
		GUI.skin.textField.fontSize			= fontSize;
		GUI.skin.textField.normal.textColor	= Color.white;
		GUI.skin.textField.alignment		= TextAnchor.MiddleCenter;
		GUI.skin.textField.wordWrap			= true;
		
		GUI.skin.textArea.fontSize			= fontSize;
		GUI.skin.textArea.normal.textColor	= Color.white;
		GUI.skin.textArea.alignment			= TextAnchor.MiddleCenter;
		GUI.skin.textArea.wordWrap			= true;

		GUI.skin.label.fontSize				= fontSize;
		GUI.skin.label.normal.textColor		= Color.white;
		GUI.skin.label.alignment			= TextAnchor.MiddleCenter;
		GUI.skin.label.wordWrap				= true;
		
		GUI.skin.toggle.fontSize			= fontSize;
		GUI.skin.toggle.alignment			= TextAnchor.MiddleCenter;
		
		Color OnColor						= new Color(0.0f, 0.75f, 0.0f, 1.0f);
		Color OffColor						= new Color(0.75f, 0.0f, 0.0f, 1.0f);	
		// Toggle captions are red when off and green when on, in every interaction state.
		GUI.skin.toggle.normal.textColor	= OffColor;
		GUI.skin.toggle.active.textColor	= OffColor;
		GUI.skin.toggle.focused.textColor	= OffColor;
		GUI.skin.toggle.hover.textColor		= OffColor;
		
		GUI.skin.toggle.onHover.textColor	= OnColor;
		GUI.skin.toggle.onActive.textColor	= OnColor;
		GUI.skin.toggle.onFocused.textColor	= OnColor;
		GUI.skin.toggle.onNormal.textColor	= OnColor;
		GUI.skin.toggle.wordWrap			= true;
		GUI.skin.toggle.padding				= new RectOffset();
		GUI.skin.toggle.overflow			= new RectOffset();
		GUI.skin.toggle.border				= new RectOffset(5, 6, 4, 6);
	
		GUI.skin.horizontalSlider.fixedHeight = smallLineHeight;
		
		GUI.skin.horizontalSliderThumb.fixedHeight = smallLineHeight;
		GUI.skin.horizontalSliderThumb.fixedWidth = smallLineHeight / 2;
		
		// A fixed size of 0 lets that dimension stretch, so scrollbars size to their view along
		// their length.
		GUI.skin.horizontalScrollbar.fixedWidth = 0;
		GUI.skin.horizontalScrollbar.fixedHeight = smallLineHeight;
		GUI.skin.horizontalScrollbarThumb.margin = new RectOffset();		
		GUI.skin.horizontalScrollbarThumb.fixedHeight = smallLineHeight;
		GUI.skin.horizontalScrollbarThumb.fixedWidth = 0;
		
		GUI.skin.verticalScrollbar.fixedWidth = smallLineHeight;
		GUI.skin.verticalScrollbar.fixedHeight = 0;
		GUI.skin.verticalScrollbarThumb.margin = new RectOffset();		
		GUI.skin.verticalScrollbarThumb.fixedHeight = 0;
		GUI.skin.verticalScrollbarThumb.fixedWidth = smallLineHeight;
		
		DrawBG();
		DrawBG();
		DrawBG();

		GUILayoutOption[] titleLayout = {
			GUILayout.Width(Screen.width),
			GUILayout.Height(lineHeight)
		};
		
		// Vertical budget on 720 pixels: the title sits at 0, the tabs at 55.4, and the menu at
		// 110.8 with height 504 - 110.8 = 393.2, ending at the 70% line. The log starts at 504
		// with a button row, then a scroll view of 216 - 55.4 = 160.6.
		GUILayoutOption[] menuLayout = {
			GUILayout.Width(Screen.width), 
			GUILayout.Height(Screen.height * menuPercent - lineHeight - lineHeight)
		};
		
		GUILayoutOption[] chatBoxLayout = {
			GUILayout.Width(Screen.width), 
			GUILayout.Height(Screen.height * (1 - menuPercent) - lineHeight)
		};

		
		// Draw Title (stage info)
		GUILayout.BeginArea(new Rect(0, 0, Screen.width, Screen.height));
		{
			GUI.backgroundColor = Color.red;
			DrawTitle(smallLayout);
			GUI.backgroundColor = Color.white;
			
		} GUILayout.EndArea();
		
		// Draw Tab
		GUILayout.BeginArea(new Rect(0, lineHeight, Screen.width, Screen.height));
		{
			GUI.backgroundColor = new Color(0.0f, 0.75f, 0.0f, 1.0f);
			DrawTabMenu(smallLayout);
			GUI.backgroundColor = Color.white;
			
		} GUILayout.EndArea();
		
		// Draw Scroll Menu
		GUILayout.BeginArea(new Rect(0, lineHeight + lineHeight, Screen.width, Screen.height));
		{
			// BeginScrollView returns the position after the user's scrollbar input, and Update
			// also writes this field, so both paths move the same view.
			menuScrollPos = GUILayout.BeginScrollView(menuScrollPos, menuLayout);
			{
				DrawDebugMenu(layout, smallLayout);
			} GUILayout.EndScrollView();
			
		} GUILayout.EndArea();
		
		// Draw Chat Box
		GUILayout.BeginArea(new Rect(0, Screen.height * menuPercent, Screen.width, Screen.height));
		{
			GUILayout.BeginHorizontal();
			
			GUI.backgroundColor = Color.yellow;
			if (GUILayout.Button("Clear", smallLayout)) m_debugMessage = string.Empty;
			if (GUILayout.Button("Dump UI", smallLayout))			UISystem.Dump(false);
			if (GUILayout.Button("Dump UI (filter)", smallLayout))	UISystem.Dump(true);
			GUI.backgroundColor = Color.white;
			
			GUILayout.EndHorizontal();
			
			msgScrollPos = GUILayout.BeginScrollView(msgScrollPos, chatBoxLayout);
			
			GUILayoutOption[] chatBoxTextLayout = {
				GUILayout.Width(Screen.width)
			};
			
			// Clearing the fixed sizes lets the log label grow with its text inside the scroll
			// view.
			GUI.skin.label.fixedWidth = 0.0f;
			GUI.skin.label.fixedHeight = 0.0f;
			GUILayout.Label(m_debugMessage, chatBoxTextLayout);
			
			GUILayout.EndScrollView();
			
		} GUILayout.EndArea();
		
		// These are computed after drawing, so Update's touch tests always use the values from the
		// last OnGUI.
		windowRect = new Rect(windowMargin.x, 
							  windowMargin.y, 
		                      Screen.width - 2 * windowMargin.x, 
		                      Screen.height - 2 * windowMargin.y);
		listSize = new Vector2(windowRect.width - 2 * listMargin.x, 
		                       windowRect.height - 2 * listMargin.y);
	}
	
	/// <summary>
	/// Each call appends one line, and only the Clear button trims the log.
	/// </summary>
	public static void AddDebugMessage(string msg)
	{
		if (isRelease) return;
		m_debugMessage += msg + "\n";
	}
	
	/// <summary>
	/// Broadcasts the lock state first, then looks up both objects by name only while the cached
	/// reference is null. GameObject.Find skips inactive objects, so the cached reference is what
	/// lets closing the menu reactivate them.
	/// </summary>
	void EnterDebugMenu(bool isEnter)
	{
		EventManager.Broadcast(debugMenuLocker, this, isEnter, string.Empty);
		if( dragCollider == null )
			dragCollider = GameObject.Find("DragCollider");
		if( puzzleGameF == null )
			puzzleGameF = GameObject.Find("PuzzleGameF");
		
		if (isEnter)
		{
			TimeManager.Pause("DebugMenu");
			if( dragCollider != null )
				dragCollider.SetActive(false);

			if( puzzleGameF != null )
				puzzleGameF.SetActive(false);
		}
		else
		{
			TimeManager.Unpause("DebugMenu");
			if( dragCollider != null )
				dragCollider.SetActive(true);

			if( puzzleGameF != null )
				puzzleGameF.SetActive(true);
		}
	}

    /// <summary>
    /// Reads the chapter's stored ID list, starts a new list when the entry is missing or not an
    /// ArrayList, appends a fake ID and saves it back.
    /// </summary>
    private void AddFakeKey(string chapter)
    {
        object fbidListObj = null;
        fbidListObj = SaveSlot.instance.GetData(SaveSlot.savetype.UNLOCK_CHAPTER_FBIDs, chapter, 0);
        ArrayList fbidList = null;
        if (fbidListObj != null)
        {
            fbidList = fbidListObj as ArrayList;
        }
        if (fbidList == null)
        {
            fbidList = new ArrayList();
        }

        // Append new fbid
        string newFBID = "FBID" + m_debugMessage.Length.ToString();
        fbidList.Add(newFBID);
        SaveSlot.instance.SaveData(SaveSlot.savetype.UNLOCK_CHAPTER_FBIDs, fbidList, chapter);

        AddDebugMessage(chapter + " = " + newFBID);
    }

	/// <summary>
	/// Builds one message to a fixed recipient list and sends it synchronously over SMTP with SSL
	/// on port 587. Any send failure is thrown to the caller.
	/// </summary>
	public static void SendMailToDevelopers(string sTitle, string dataString)
	{
		System.Net.Mail.MailMessage message = new System.Net.Mail.MailMessage();
		message.From = new System.Net.Mail.MailAddress("dev1@studio.example", "Thelostkids"); 
		
		// Add team members
		message.To.Add("dev1@studio.example");
		message.To.Add("dev2@studio.example");
		message.To.Add("dev3@studio.example");
		message.To.Add("dev4@studio.example");
			
		// Input MacID
		string machineID = CommonFunc.getIntGuidString();
		// The parts are joined with no separators, so the title's leading space is what sets it
		// apart from the account.
		message.Subject = "Machine ID:" + machineID + "SaveSlot:" + SaveSlot.instance.GetCurrSlot() + "Account:" + ServerSessionMgr.m_sAccount + sTitle; 
		message.Body = dataString; 

		System.Net.Mail.SmtpClient sc = new System.Net.Mail.SmtpClient("smtp.gmail.com");

        sc.Port = 587;
		sc.Credentials = new System.Net.NetworkCredential("SMTP_USERNAME", "SMTP_PASSWORD");
		sc.EnableSsl = true;
		sc.Send(message);
	}
}
