/*
 * Checks how UI panels and dialogs are driven by the event system, with UIKit standing in for
 * scene objects and prefab assets. Each test builds components on Resources prefabs, broadcasts
 * events, then asserts on what UISystem, UILocker and DialogSystem report. Destruction, dialog
 * cleanup and delayed events only show up after EngineLoop advances frames, so each test steps the
 * loop before checking them.
 */
using System.Collections.Generic;
using Telmeno;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class UISystemTests : GameTest
	{
		[Fact]
		public void LoadPanelEventMakesAPanelUISystemFindsAndItsDestroyEventRemovesIt()
		{
			GameObject prefab = UIKit.Prefab("Prefabs/UI/StageInfoPanel");
			// The EventToDestroy is added to the prefab asset rather than to a live panel, so the
			// spawned panel is expected to carry it.
			UIKit.DestroyedBy(prefab, "DestroyStageInfoPanel");
			EventToUISpawner spawner = Make<EventToUISpawner>("StageInfoSpawner", s =>
			{
				s.m_eventID = "LoadStageInfo";
				s.prefab = prefab;
			});

			Assert.Null(UISystem.GetObject("StageInfoPanel"));
			Assert.True(EventManager.Broadcast("LoadStageInfo", null, true, string.Empty));
			// UISystem looks the panel up by the prefab's name, not by the spawner's name.
			GameObject panel = UISystem.GetObject("StageInfoPanel");
			Assert.NotNull(panel);
			Assert.Same(spawner.transform, panel.transform.parent);
			Assert.True(panel.activeInHierarchy);

			EventManager.Broadcast("DestroyStageInfoPanel", null, true, string.Empty);
			// The panel is only removed after a frame passes, so both checks below must come after
			// this step.
			EngineLoop.Frame();
			// Unity's overloaded == is true for a destroyed object, while the C# reference itself
			// stays non-null, so Assert.Null would not work here.
			Assert.True(panel == null);
			Assert.Null(UISystem.GetObject("StageInfoPanel"));
		}

		[Fact]
		public void SpawnedBlockerLocksTheNamedUIWhileItLives()
		{
			GameObject menuPrefab = UIKit.Prefab("Prefabs/UI/MainMenuPanel");
			// The collider goes on the prefab so that the spawned menu's PlayButton has something
			// for the lock to disable.
			UIKit.Child(menuPrefab, "PlayButton").AddComponent<BoxCollider>();
			GameObject popupPrefab = UIKit.Prefab("Prefabs/UI/OptionPanel");
			UIKit.DestroyedBy(popupPrefab, "DestroyOptionPanel");
			Make<EventToUISpawner>("MenuSpawner", s => { s.m_eventID = "LoadMainMenuPanel"; s.prefab = menuPrefab; });
			Make<EventToUISpawner>("OptionSpawner", s =>
			{
				s.m_eventID = "LoadOption";
				s.prefab = popupPrefab;
				// The blocked UI is named the same way UISystem names the spawned menu.
				s.blockUIs = new string[] { "MainMenuPanel" };
			});

			EventManager.Broadcast("LoadMainMenuPanel", null, true, string.Empty);
			GameObject play = UISystem.GetObject("MainMenuPanel").transform.Find("PlayButton").gameObject;
			EventManager.Broadcast("LoadOption", null, true, string.Empty);
			Assert.True(UILocker.IsLock(play));
			Assert.False(play.collider.enabled);

			EventManager.Broadcast("DestroyOptionPanel", null, true, string.Empty);
			// The lock lasts as long as the option panel does, so it is only released once a frame
			// has destroyed that panel.
			EngineLoop.Frame();
			Assert.False(UILocker.IsLock(play));
			Assert.True(play.collider.enabled);
		}

		[Fact]
		public void EventToDialogAsksForAYesNoDialogAndTheYesClickReachesItsListener()
		{
			GameObject prefab = UIKit.Prefab(UtilityConfig.instance.getPrefabsDialogPath() + "DialogPanel-YesNo 1");
			UIKit.Child(prefab, "Text").AddComponent<UILabel>();
			GameObject yes = UIKit.Child(prefab, "YesButton");
			yes.AddComponent<BoxCollider>();
			// The Yes button sends the generic DialogYesNo-Yes event, and the dialog turns it into
			// its own extraEventYes, QuitYes.
			yes.AddComponent<NGUIToEvent>().eventOnNGUI = UIKit.Events(UIKit.Element("DialogYesNo-Yes"));
			Make<EventToDialog>("AskQuit", d =>
			{
				d.m_eventID = "AskQuit";
				d.dialogName = "DialogYesNo";
				d.textOverride = "Quit the game?";
				d.extraEventYes = "QuitYes";
				d.extraEventNo = "QuitNo";
			});
			List<string> yesHeard = UIKit.Listen("QuitYes");
			List<string> noHeard = UIKit.Listen("QuitNo");
			List<string> finished = UIKit.Listen("FinishDialog");

			EventManager.Broadcast("AskQuit", null, true, string.Empty);
			GameObject panel = UISystem.GetObject("DialogPanel-YesNo 1");
			Assert.NotNull(panel);
			Assert.True(DialogSystem.AnyDialogExist());
			Assert.Equal("Quit the game?", panel.GetComponentInChildren<UILabel>().text);

			UICamera.Click(panel.transform.Find("YesButton").gameObject);
			Assert.Single(yesHeard);
			Assert.Empty(noHeard);
			// The dialog stops counting as open as soon as it is clicked, but its panel is removed
			// and FinishDialog heard only after two frames.
			Assert.False(DialogSystem.AnyDialogExist());
			EngineLoop.Run(2);
			Assert.Null(UISystem.GetObject("DialogPanel-YesNo 1"));
			Assert.Single(finished);
		}

		[Fact]
		public void DialogsAskedTogetherShowOneAfterAnother()
		{
			List<string> yesHeard = UIKit.Listen("FirstYes");
			List<string> secondNo = UIKit.Listen("SecondNo");
			DialogSystem.RequestDialog("DialogYesNo", "first", "FirstYes", "FirstNo");
			// The second request waits in a queue, so its OK panel does not appear until the first
			// dialog is answered.
			DialogSystem.RequestDialog("DialogOK", "second", "SecondYes", "SecondNo");
			Assert.NotNull(UISystem.GetObject("DialogPanel-YesNo 1"));
			Assert.Null(UISystem.GetObject("DialogPanel-OK"));

			EventManager.Broadcast("DialogYesNo-Yes", null, true, string.Empty);
			Assert.Single(yesHeard);
			Assert.NotNull(UISystem.GetObject("DialogPanel-OK"));

			// Once the first dialog is answered, the next answer goes to the queued second dialog,
			// which sends SecondNo.
			EventManager.Broadcast("DialogYesNo-No", null, true, string.Empty);
			Assert.Single(secondNo);
			Assert.False(DialogSystem.AnyDialogExist());

			// A dialog removed by its id goes without an answer.
			int third = DialogSystem.RequestDialog("DialogOK", "third", "ThirdYes", "ThirdNo");
			// The listener can be added after the request because the answer would only come
			// later.
			List<string> thirdYes = UIKit.Listen("ThirdYes");
			DialogSystem.RemoveDialog(third);
			Assert.False(DialogSystem.AnyDialogExist());
			EventManager.Broadcast("CloseDialogOK", null, true, string.Empty);
			Assert.Empty(thirdYes);
		}

		[Fact]
		public void DelayedBroadcastArrivesOnlyAfterItsDelay()
		{
			List<string> heard = UIKit.Listen("Ping");
			// The Vector2 holds a 1-second delay, and the two runs below place its arrival between
			// frame 29 and frame 31.
			EventManager.Broadcast("Ping", null, true, "late", null, new Vector2(1f, 1f));
			Assert.Empty(heard);
			EngineLoop.Run(29);
			Assert.Empty(heard);
			EngineLoop.Run(2);
			Assert.Equal(new[] { "True:late" }, heard);

			// Scaled delays wait while the game is paused; real-time ones do not.
			List<string> scaled = UIKit.Listen("Scaled");
			List<string> real = UIKit.Listen("Real");
			TimeManager.Pause("Test");
			// The final flag selects scaled time: true waits while TimeManager is paused, false
			// counts real time.
			EventManager.Broadcast("Scaled", null, true, string.Empty, null, new Vector2(0.5f, 0.5f), true);
			EventManager.Broadcast("Real", null, true, string.Empty, null, new Vector2(0.5f, 0.5f), false);
			EngineLoop.Run(20);
			Assert.Empty(scaled);
			Assert.Single(real);
			TimeManager.Unpause("Test");
			EngineLoop.Run(20);
			Assert.Single(scaled);

			// A delayed object event reaches only its target, after its delay.
			Collider first = new GameObject("First").AddComponent<BoxCollider>();
			Collider second = new GameObject("Second").AddComponent<BoxCollider>();
			EventToEnable target = Make<EventToEnable>("Target", l => { l.m_eventID = "Off"; l.setActive = false; l.targetComp = new Component[] { first }; });
			Make<EventToEnable>("Other", l => { l.m_eventID = "Off"; l.setActive = false; l.targetComp = new Component[] { second }; });
			// Both components listen for "Off", but an object event reaches only target, so second
			// stays enabled.
			EventManager.SendObjectEvent(target.gameObject, "Off", null, true, string.Empty, null, new Vector2(0.2f, 0.2f));
			Assert.True(first.enabled);
			EngineLoop.Run(8);
			Assert.False(first.enabled);
			Assert.True(second.enabled);
		}
	}
}
