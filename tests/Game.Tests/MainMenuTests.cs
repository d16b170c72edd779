using System.Collections.Generic;
using Telmeno;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>The boot and the main menu scene as the game's scene held them.</summary>
	internal static class MenuScene
	{
		/// <summary>Boots the game to the main menu: tables loaded, save slot and server session up.</summary>
		public static void BootToMainMenu()
		{
			Boot.CreateBootScene();
			Assert.True(Boot.RunToMainMenu());
			Assert.Equal(ServerSessionMgr.ServerSessionState.PLAYING, ServerSessionMgr.GetCurrState());
			// APUIGame sees the load done on its next half-second check and announces the menu.
			EngineLoop.Run(16);
		}

		static Transform Cam(string name, Vector3 pos)
		{
			GameObject go = new GameObject(name, typeof(Camera));
			go.transform.position = pos;
			return go.transform;
		}

		/// <summary>A chapter book: named after its chapter, with its near and far cameras and its open clip.</summary>
		public static GameObject Book(string chapter, AnimationClip open, GameObject locker = null)
		{
			GameObject book = new GameObject(chapter);
			book.SetActive(false);
			Animation anim = book.AddComponent<Animation>();
			anim.AddClip(open, open.name);
			BookChapterInit init = book.AddComponent<BookChapterInit>();
			init.m_bookAnimation = anim;
			init.m_lockerObject = locker;
			init.m_cameraNear = Cam(chapter + "Near", new Vector3(0, 2, -2)).camera;
			init.m_cameraFar = Cam(chapter + "Far", new Vector3(0, 6, -6)).camera;
			init.m_cameraNear.transform.parent = init.m_cameraFar.transform.parent = book.transform;
			return book;
		}

		/// <summary>
		/// The main menu with the two chapters' books and the last, coming-soon book (which holds no
		/// chapter).
		/// </summary>
		public static MainMenuSystem Menu(GameObject locker = null)
		{
			AnimationClip open = new AnimationClip { name = "BookOpen" };
			GameObject[] books = { Book("Chapter_01", open), Book("Chapter_02", open, locker), new GameObject("ComingSoon") };
			GameObject go = new GameObject("MainMenuSystem");
			go.SetActive(false);
			MainMenuSystem menu = go.AddComponent<MainMenuSystem>();
			menu.m_mainCamera = Cam("Main Camera", new Vector3(0, 10, -10));
			menu.m_avatarCamera = Cam("PIPAvatarCamera", Vector3.zero);
			menu.m_cameraTitleScreen = Cam("TitleCam", new Vector3(0, 20, -20));
			menu.m_cameraChapterSelect = Cam("ChapterCam", new Vector3(0, 10, -10));
			menu.m_cameraMapSelect = Cam("MapCam", new Vector3(0, 4, -4));
			menu.m_cameraEnergyBook = Cam("EnergyCam", new Vector3(0, 30, -5));
			menu.m_systemEnergyBook = UIKit.Prefab("Prefabs/MainMenu/EnergyBookSystem");
			menu.m_systemAvatarStore = UIKit.Prefab("Prefabs/MainMenu/AvatarStoreSystem");
			menu.m_animBookOpen = open;
			menu.m_camTransCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
			menu.m_chapterBook = books;
			// The drag plane: a thin board across the books' row, facing the chapter camera.
			BoxCollider drag = new GameObject("DragPlane").AddComponent<BoxCollider>();
			drag.size = new Vector3(100f, 100f, 0.1f);
			menu.m_chapterDragCollider = drag;
			go.SetActive(true);
			foreach (GameObject book in books)
				book.SetActive(true);
			return menu;
		}
	}

	public class MainMenuTests : GameTest
	{
		[Fact]
		public void TitleGoesToChapterSelectAndTheJumpIntoTheOpenBookOpensItsMap()
		{
			MenuScene.BootToMainMenu();
			EnergyManager.SetCurrEnergy(5);
			List<string> title = UIKit.Listen("UIGame.MainMenu");
			List<string> chapters = UIKit.Listen("UIGame.ChapterSelect");
			List<string> map = UIKit.Listen("LoadMapChapter_01Panel");
			MainMenuSystem menu = MenuScene.Menu();
			GameObject[] books = menu.m_chapterBook;
			List<string> playerOnBook1 = UIKit.Listen("ShowPlayerOnBook", books[0]);
			List<string> jumpIntoBook1 = UIKit.Listen("PlayJumpBookAnim", books[0]);
			List<string> book2Dark = UIKit.Listen("SetBookDark", books[1]);

			EngineLoop.Frame();
			Assert.Single(title);
			Assert.Equal(new[] { "True:" }, book2Dark);
			Assert.Contains("True:", playerOnBook1);
			Assert.Equal("Stage01-01", SaveSlot.instance.GetData(SaveSlot.savetype.PLAYER_POSITION, null, 0));
			Assert.Equal("Chapter_01", MainMenuSystem.CurrChapterName());
			Assert.Equal(new Vector3(1.2f, 1.2f, 1.2f), books[0].transform.localScale);
			Assert.Equal(new Vector3(5f, 0f, 0f), books[1].transform.position);

			EventManager.Broadcast("GoChapterScreen", menu.gameObject, true, string.Empty);
			Assert.Empty(chapters);
			EngineLoop.Run(20);
			Assert.Single(chapters);
			Assert.Equal(menu.m_cameraChapterSelect.position, menu.m_mainCamera.position);

			// A tap on the open book in focus, in the middle of the screen, plays its jump-in.
			Vector2 middle = new Vector2(Screen.width / 2f, Screen.height / 2f);
			Finger(TouchPhase.Began, middle);
			Finger(TouchPhase.Ended, middle);
			Assert.Contains("True:", jumpIntoBook1);

			// The book's jump-in animation ends: the camera goes in over two legs and the chapter's
			// map panel is asked for.
			EventManager.Broadcast("JumpIntoBookEnd", books[0], true, string.Empty);
			EngineLoop.Run(30);
			Assert.Empty(map);
			EngineLoop.Run(15);
			Assert.Single(map);
			Assert.Equal(books[0].GetComponent<BookChapterInit>().m_cameraNear.transform.position, menu.m_mainCamera.position);
		}

		[Fact]
		public void ClearingChapterOneMakesTwoUnlockableAndItsCoinPriceOpensIt()
		{
			MenuScene.BootToMainMenu();
			EnergyManager.SetCurrEnergy(5);
			SaveSlot.instance.SaveData(SaveSlot.savetype.FIRST_STARTUP, 1, null);
			SaveSlot.instance.SaveData(SaveSlot.savetype.PLAYER_POSITION, "Stage02-01");
			List<string> notEnough = UIKit.Listen("DialogMoneyNotEnough");
			List<string> stars = UIKit.Listen("SetStarToUnlock");
			List<string> coins = UIKit.Listen("SetCoinToUnlock");
			List<string> map = UIKit.Listen("LoadMapChapter_02Panel");
			GameObject locker = new GameObject("Locker");
			List<string> readyUnlockAnim = UIKit.Listen("AnimReadyUnlock", locker);
			List<string> unlockAnim = UIKit.Listen("AnimUnlock", locker);
			MenuScene.Menu(locker);
			EngineLoop.Frame();
			Assert.Equal("Chapter_02", MainMenuSystem.CurrChapterName());
			Assert.Equal(CheckUnlock.STATE_LOCKED, CheckUnlock.instance.Chapter("Chapter_02"));
			Assert.False(CheckUnlock.instance.Stage("Stage02-01"));
			Assert.True(CheckUnlock.instance.Stage("Stage01-01"));
			Assert.False(CheckUnlock.instance.Stage("Stage01-02"));

			// Clearing Stage01-05 records the next chapter and its first stage; a sync refreshes the books.
			SaveSlot.instance.SaveData(SaveSlot.savetype.UNLOCK, 1, "Chapter_02");
			SaveSlot.instance.SaveData(SaveSlot.savetype.UNLOCK, 1, "Stage02-01");
			SaveSlot.instance.SaveData(SaveSlot.savetype.STARFOUND, 3, "Stage01-01");
			EventManager.Broadcast("SyncDataFinish");
			Assert.Equal(CheckUnlock.STATE_UNLOCKABLE, CheckUnlock.instance.Chapter("Chapter_02"));
			Assert.Equal(new[] { "True:" }, readyUnlockAnim);
			Assert.Empty(unlockAnim);

			EventManager.Broadcast("GoChapterScreen");
			EngineLoop.Run(20);
			EventManager.Broadcast("ChapterUnlockStart");
			Assert.Equal(new[] { "True:3/9" }, stars);
			Assert.Equal(new[] { "True:500" }, coins);

			// Without the coins the chapter stays shut; with them it opens and the coins are spent.
			MoneyMgr.Add("499");
			EventManager.Broadcast("UnlockByStar");
			Assert.Single(notEnough);
			Assert.Equal("499", MoneyMgr.Get());
			Assert.Equal(CheckUnlock.STATE_UNLOCKABLE, CheckUnlock.instance.Chapter("Chapter_02"));

			MoneyMgr.Add("101");
			EventManager.Broadcast("UnlockByStar");
			Assert.Single(notEnough);
			Assert.Equal("100", MoneyMgr.Get());
			Assert.Equal(CheckUnlock.STATE_NOT_COMPLETE, CheckUnlock.instance.Chapter("Chapter_02"));
			Assert.Contains("True:", unlockAnim);

			// With no jump-in event from the book, the menu goes into the chapter by itself.
			Assert.True(EngineLoop.RunUntil(() => map.Count > 0, 400));
		}

		[Fact]
		public void ChapterSelectOpensOnlyAVisibleBookAndItsMapListsAButtonPerStage()
		{
			MenuScene.BootToMainMenu();
			List<string> notUnlocked = UIKit.Listen("OpenConversation");
			GameObject book1 = new GameObject("Chapter_01");
			GameObject book2 = new GameObject("Chapter_02");
			book2.transform.position = new Vector3(3f, 0f, 0f);
			Camera cam = new GameObject("MenuCamera").AddComponent<Camera>();
			List<string> camMoves = UIKit.Listen("StartTransformCamera", cam.gameObject);
			Make<ChapterSelectMenu>("ChapterSelectMenu", c =>
			{
				c.menuCamera = cam;
				c.chapterObj = new List<GameObject> { book1, book2 };
				c.fMAX_CAMERA_X = 3f;
			});

			// The map panel: buttons spawned from the stage button prefab onto the slots of the list.
			GameObject button = UIKit.Prefab("Prefabs/UI/StageButton");
			button.AddComponent<BoxCollider>();
			UIKit.Child(button, "Label").AddComponent<UILabel>();
			StageButton stageButton = button.AddComponent<StageButton>();
			stageButton.m_backgroundObject = UIKit.Child(button, "Background");
			stageButton.m_starParentObject = UIKit.Child(button, "Stars");
			GameObject mapPanel = UIKit.Prefab("Prefabs/UI/MapChapter_01Panel");
			mapPanel.AddComponent<UITable>();
			AutoMapList list = mapPanel.AddComponent<AutoMapList>();
			list.StageButtonObject = button;
			GameObject slots = UIKit.Child(mapPanel, "Slots");
			Transform[] pos = new Transform[5];
			for (int i = 0; i < 5; i++)
			{
				pos[i] = UIKit.Child(slots, "Slot" + i).transform;
				pos[i].position = new Vector3(i * 100f, 0f, 0f);
			}
			slots.AddComponent<MapButtonPosList>().PosList = pos;
			list.ChapterList = new GameObject[] { slots };
			Make<EventToUISpawner>("MapSpawner", s => { s.m_eventID = "LoadMapChapter_01Panel"; s.prefab = mapPanel; });
			EngineLoop.Frame();

			// A click on a book out of focus does nothing; the locked book, once dragged to, says so.
			EventManager.Broadcast("ChapterClick", book2, true, string.Empty);
			Assert.Empty(notUnlocked);
			EventManager.Broadcast("DragBook", null, true, string.Empty, new object[] { new Vector2(-200f, 0f) });
			EngineLoop.Frame();
			EventManager.Broadcast("ChapterClick", book2, true, string.Empty);
			Assert.Equal(new[] { "False:Chapter_Not_Unlock" }, notUnlocked);
			Assert.Empty(camMoves);

			EventManager.Broadcast("DragBook", null, true, string.Empty, new object[] { new Vector2(200f, 0f) });
			EngineLoop.Frame();
			EventManager.Broadcast("ChapterClick", book1, true, string.Empty);
			Assert.Equal("Chapter_01", APUIGame.GetCurrChapter());
			EngineLoop.Run(31);
			Assert.Single(camMoves);

			// The camera's move ends in the map state, which asks for the chapter's map panel.
			EventManager.Broadcast("UIGame.Map");
			GameObject panel = UISystem.GetObject("MapChapter_01Panel");
			Assert.NotNull(panel);
			EngineLoop.Frame();
			StageButton[] buttons = panel.GetComponentsInChildren<StageButton>();
			Assert.Equal(new[] { "Stage01-01", "Stage01-02", "Stage01-03", "Stage01-04", "Stage01-05" },
				System.Array.ConvertAll(buttons, b => b.name));
			Assert.Equal("3", buttons[2].GetComponentInChildren<UILabel>().text);
			Assert.Equal(new Vector3(200f, 0f, 0f), buttons[2].transform.position);
		}

		/// <summary>Leaves the main menu for a stage and comes back as the stage's win buttons do.</summary>
		static MainMenuSystem BackFromStage(string stage)
		{
			Application.LoadLevel(stage);
			EngineLoop.Frame();
			EventManager.Broadcast("GoMainMenu");
			Assert.True(EngineLoop.RunUntil(() => Application.loadedLevelName == "MainMenu", 10));
			MainMenuSystem menu = MenuScene.Menu();
			EngineLoop.Frame();
			return menu;
		}

		[Fact]
		public void BackFromAStageTheMenuReopensTheChapterMapOrAfterTheLastStageMovesToTheNextBook()
		{
			MenuScene.BootToMainMenu();
			EnergyManager.SetCurrEnergy(5);
			List<string> map = UIKit.Listen("LoadMapChapter_01Panel");
			List<string> chapters = UIKit.Listen("UIGame.ChapterSelect");
			List<string> title = UIKit.Listen("UIGame.MainMenu");
			MenuScene.Menu();
			EngineLoop.Frame();
			Assert.Single(title);

			MainMenuSystem menu = BackFromStage("Stage01-02");
			Assert.Single(map);
			Assert.Single(title);
			Assert.Equal(menu.m_chapterBook[0].GetComponent<BookChapterInit>().m_cameraNear.transform.position, menu.m_mainCamera.position);

			// "Next" after a chapter's last stage goes to chapter select on the following book.
			GlobalValue.goChapterFlag = true;
			menu = BackFromStage("Stage01-05");
			Assert.Single(map);
			Assert.Single(chapters);
			Assert.Equal("Chapter_02", MainMenuSystem.CurrChapterName());
			Assert.Equal(new Vector3(5f, 10f, -10f), menu.m_mainCamera.position);
			Assert.False(GlobalValue.goMapFlag);
		}

		[Fact]
		public void BackStepsOutOneScreenAtATimeAndLeavesTheMapOnlyOnceItHasFaded()
		{
			MenuScene.BootToMainMenu();
			EnergyManager.SetCurrEnergy(5);
			List<string> title = UIKit.Listen("UIGame.MainMenu");
			List<string> chapters = UIKit.Listen("UIGame.ChapterSelect");
			List<string> energyBook = UIKit.Listen("UIGame.EnergyBook");
			List<string> mapFade = UIKit.Listen("FadeoutMapPanel");
			List<string> quit = UIKit.Listen("DialogQuitGame");
			MainMenuSystem menu = MenuScene.Menu();
			EngineLoop.Frame();
			EventManager.Broadcast("GoChapterScreen");
			EngineLoop.Run(20);
			EventManager.Broadcast("JumpIntoBookEnd");
			EngineLoop.Run(45);

			// From the map, Back waits for the map panel's fade before the book closes.
			Assert.True(EventManager.Broadcast("PageBack"));
			Assert.Single(mapFade);
			EngineLoop.Run(40);
			Assert.Single(chapters);
			EventManager.Broadcast("MapEndFade");
			Assert.Equal(-1f, menu.m_chapterBook[0].GetComponent<Animation>()["BookOpen"].speed);
			Assert.True(EngineLoop.RunUntil(() => chapters.Count == 2, 40));

			// The energy book's system lives while its screen is shown.
			EventManager.Broadcast("GoEnergyBook");
			Assert.True(EngineLoop.RunUntil(() => energyBook.Count == 1, 20));
			Assert.NotNull(GameObject.Find("EnergyBookSystem(Clone)"));
			EventManager.Broadcast("PageBack");
			Assert.True(EngineLoop.RunUntil(() => chapters.Count == 3, 20));
			EngineLoop.Frame();
			Assert.Null(GameObject.Find("EnergyBookSystem(Clone)"));

			// Locked, Back is not taken; then chapter select goes back to the title, which asks to quit.
			EventManager.Broadcast("MainMenuLocker", menu.gameObject, true);
			Assert.False(EventManager.Broadcast("PageBack"));
			EventManager.Broadcast("MainMenuLocker", menu.gameObject, false);
			EventManager.Broadcast("PageBack");
			Assert.True(EngineLoop.RunUntil(() => title.Count == 2, 20));
			EventManager.Broadcast("PageBack");
			Assert.Single(quit);

			// Straight from the avatar store to the energy book, the store's system goes and the book's stays.
			EventManager.Broadcast("GoAvatarStore");
			EngineLoop.Run(20);
			Assert.NotNull(GameObject.Find("AvatarStoreSystem(Clone)"));
			EventManager.Broadcast("GoEnergyBook");
			Assert.True(EngineLoop.RunUntil(() => energyBook.Count == 2, 20));
			EngineLoop.Frame();
			Assert.Null(GameObject.Find("AvatarStoreSystem(Clone)"));
			Assert.NotNull(GameObject.Find("EnergyBookSystem(Clone)"));
		}
	}
}
