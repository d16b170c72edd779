using System;
using System.Collections;
using System.Collections.Generic;
using Telmeno;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>What the absent scenes and assets held, built the way the project's prefabs were.</summary>
	internal static class UIKit
	{
		/// <summary>The prefab at the resource path: an asset that never comes alive itself.</summary>
		public static GameObject Prefab(string path)
		{
			return (GameObject)Resources.Load(path);
		}

		/// <summary>A child of a prefab (or of a live object), made under it.</summary>
		public static GameObject Child(GameObject parent, string name)
		{
			GameObject go = new GameObject(name);
			go.transform.parent = parent.transform;
			return go;
		}

		/// <summary>An event element as the inspector would hold it.</summary>
		public static EventElement Element(string eventID, params UnityEngine.Object[] targets)
		{
			EventElement e = new EventElement();
			e.eventID = eventID;
			e.eventTarget = targets;
			return e;
		}

		public static EventArray Events(params EventElement[] elements)
		{
			EventArray a = new EventArray();
			a.eventArray = elements;
			return a;
		}

		/// <summary>Records each arrival of the event (its paramBool and paramString).</summary>
		public static List<string> Listen(string eventID)
		{
			GameObject go = new GameObject("Heard-" + eventID);
			UnityEngine.Object.DontDestroyOnLoad(go);
			return go.AddComponent<EventRecorder>().Listen(eventID);
		}

		/// <summary>Loads a CSV table the way InitStage does and gives the object it fills.</summary>
		public static object Csv(string name)
		{
			DataStructList.instance.init();
			object table = null;
			CSVHandler.instance.loadFile(name, (n, data) => table = DataParser.instance.CSVParser(data).targetObj);
			return table;
		}

		public static Dictionary<string, object> Json(string name)
		{
			Dictionary<string, object> result = null;
			JsonHandler.instance.loadFile(name, (n, data) => result = (Dictionary<string, object>)data);
			return result;
		}

		/// <summary>The English text table and the dialog list, as InitStage leaves them.</summary>
		public static void LoadTexts()
		{
			ConversationTextManager.AddTextGroup("Global", Json("ConversationTextManager_ENG"));
			DialogList.instance = new DialogList();
			DialogList.instance.m_DialogList = Json("DialogList");
		}
	}

	/// <summary>Listens to one event for as long as its object lives.</summary>
	internal class EventRecorder : MonoBehaviour
	{
		string m_eventID;
		readonly List<string> m_heard = new List<string>();

		public List<string> Listen(string eventID)
		{
			m_eventID = eventID;
			EventManager.AddEventListener(null, eventID, OnEvent);
			return m_heard;
		}

		bool OnEvent(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX)
		{
			m_heard.Add(paramBool + ":" + paramString);
			return true;
		}

		void OnDestroy()
		{
			if (m_eventID != null)
				EventManager.RemoveEventListener(null, m_eventID, OnEvent);
		}
	}

	public class UISystemTests : GameTest
	{
		[Fact]
		public void LoadPanelEventMakesAPanelUISystemFindsAndItsDestroyEventRemovesIt()
		{
			GameObject prefab = UIKit.Prefab("Prefabs/UI/StageInfoPanel");
			EventToDestroy closer = prefab.AddComponent<EventToDestroy>();
			closer.m_eventID = "DestroyStageInfoPanel";
			closer.destroySelf = true;
			closer.destroyTargetList = new GameObject[0];
			closer.destroyCompList = new Component[0];
			EventToUISpawner spawner = Make<EventToUISpawner>("StageInfoSpawner", s =>
			{
				s.m_eventID = "LoadStageInfo";
				s.prefab = prefab;
			});

			Assert.Null(UISystem.GetObject("StageInfoPanel"));
			Assert.True(EventManager.Broadcast("LoadStageInfo", null, true, string.Empty));
			GameObject panel = UISystem.GetObject("StageInfoPanel");
			Assert.NotNull(panel);
			Assert.Same(spawner.transform, panel.transform.parent);
			Assert.True(panel.activeInHierarchy);

			EventManager.Broadcast("DestroyStageInfoPanel", null, true, string.Empty);
			EngineLoop.Frame();
			Assert.True(panel == null);
			Assert.Null(UISystem.GetObject("StageInfoPanel"));
		}

		[Fact]
		public void SpawnedBlockerLocksTheNamedUIWhileItLives()
		{
			GameObject menuPrefab = UIKit.Prefab("Prefabs/UI/MainMenuPanel");
			UIKit.Child(menuPrefab, "PlayButton").AddComponent<BoxCollider>();
			GameObject popupPrefab = UIKit.Prefab("Prefabs/UI/OptionPanel");
			EventToDestroy closer = popupPrefab.AddComponent<EventToDestroy>();
			closer.m_eventID = "DestroyOptionPanel";
			closer.destroySelf = true;
			closer.destroyTargetList = new GameObject[0];
			closer.destroyCompList = new Component[0];
			Make<EventToUISpawner>("MenuSpawner", s => { s.m_eventID = "LoadMainMenuPanel"; s.prefab = menuPrefab; });
			Make<EventToUISpawner>("OptionSpawner", s =>
			{
				s.m_eventID = "LoadOption";
				s.prefab = popupPrefab;
				s.blockUIs = new string[] { "MainMenuPanel" };
			});

			EventManager.Broadcast("LoadMainMenuPanel", null, true, string.Empty);
			GameObject play = UISystem.GetObject("MainMenuPanel").transform.Find("PlayButton").gameObject;
			EventManager.Broadcast("LoadOption", null, true, string.Empty);
			Assert.True(UILocker.IsLock(play));
			Assert.False(play.collider.enabled);

			EventManager.Broadcast("DestroyOptionPanel", null, true, string.Empty);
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
			DialogSystem.RequestDialog("DialogOK", "second", "SecondYes", "SecondNo");
			Assert.NotNull(UISystem.GetObject("DialogPanel-YesNo 1"));
			Assert.Null(UISystem.GetObject("DialogPanel-OK"));

			EventManager.Broadcast("DialogYesNo-Yes", null, true, string.Empty);
			Assert.Single(yesHeard);
			Assert.NotNull(UISystem.GetObject("DialogPanel-OK"));

			EventManager.Broadcast("DialogYesNo-No", null, true, string.Empty);
			Assert.Single(secondNo);
			Assert.False(DialogSystem.AnyDialogExist());

			// A dialog removed by its id goes without an answer.
			int third = DialogSystem.RequestDialog("DialogOK", "third", "ThirdYes", "ThirdNo");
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
			EventManager.SendObjectEvent(target.gameObject, "Off", null, true, string.Empty, null, new Vector2(0.2f, 0.2f));
			Assert.True(first.enabled);
			EngineLoop.Run(8);
			Assert.False(first.enabled);
			Assert.True(second.enabled);
		}
	}
}
