/*
 * Drives the loading screen through a level load and checks its helper components.
 * LoadScreenPrefab builds the panel whose "LoadScreen" state machine may only step Enter, Loading,
 * Close, and the first test spawns it through an EventToUISpawner on "LoadLoadScreenPanel". The
 * first two tests follow the loading panel: the level waits for Loading, the panel is removed
 * after Close, and a too-early Close is held and replayed. The last two cover LoadingText's dots
 * and LoadingTips' rotation. Every test advances time only through EngineLoop frames and reads
 * results from broadcasts it listens to.
 */
using System.Collections;
using System.Collections.Generic;
using Telmeno;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class LoadingScreenTests : GameTest
	{
		/// <summary>
		/// Next states are given by their short names ("Loading"), while state names carry the
		/// "LoadScreen." prefix that events use.
		/// </summary>
		static EventState State(string name, params string[] next)
		{
			EventState s = new EventState();
			s.stateName = name;
			s.nextStates = next;
			return s;
		}

		/// <summary>
		/// The loading screen panel: its "LoadScreen" state machine, APLoadScreen, a fade-in that asks
		/// for the Loading state once it is done, and (closedByManager) LoadingScreenManager taking
		/// it away after Close.
		/// </summary>
		static GameObject LoadScreenPrefab(bool closedByManager = true)
		{
			GameObject prefab = UIKit.Prefab("Prefabs/UI/LoadingScreenPanel");
			EventStateMachine sm = prefab.AddComponent<EventStateMachine>();
			sm.machineName = "LoadScreen";
			// Enter can reach only Loading and Loading only Close, so a Close request while in
			// Enter is refused; the second test depends on this.
			sm.states = new EventState[]
			{
				State("LoadScreen.Enter", "Loading"),
				State("LoadScreen.Loading", "Close"),
				State("LoadScreen.Close"),
			};
			prefab.AddComponent<APLoadScreen>();
			EventElement fadeIn = UIKit.Element("LoadScreen.Loading");
			fadeIn.delayTime = new Vector2(0.5f, 0.5f);
			prefab.AddComponent<StartToEvent>().eventOnStart = UIKit.Events(fadeIn);
			// Without the manager nothing removes the panel, so the second test can still find it
			// after Close.
			if (!closedByManager)
				return prefab;
			LoadingScreenManager lsm = prefab.AddComponent<LoadingScreenManager>();
			lsm.StartLoadEventID = "LoadScreen.Loading";
			lsm.CloseLoadScreenEventID = "LoadScreen.Close";
			// After Close the first test expects the panel to remain briefly and then vanish
			// within 40 frames.
			lsm.minimumLoadingTime = 1f;
			lsm.EndLoadEvent = UIKit.Element("DestroyLoadingScreenPanel");
			// Ties the "DestroyLoadingScreenPanel" event, which EndLoadEvent sends, to removing
			// the panel.
			UIKit.DestroyedBy(prefab, "DestroyLoadingScreenPanel");
			return prefab;
		}

		[Fact]
		public void LevelLoadWaitsForTheLoadScreenToReachLoadingAndThenClosesIt()
		{
			GameObject uiRoot = new GameObject("UI Root");
			// Both the UI root and the spawner must outlive the switch to Stage01-01, or the
			// panel's parent would be destroyed with the old scene.
			Object.DontDestroyOnLoad(uiRoot);
			EventToUISpawner spawner = Make<EventToUISpawner>("LoadScreenSpawner", s =>
			{
				s.m_eventID = "LoadLoadScreenPanel";
				s.prefab = LoadScreenPrefab();
				s.parent = uiRoot;
			});
			Object.DontDestroyOnLoad(spawner.gameObject);
			Make<APUIGame>("UIGame", g => g.useLoadingScreen = true);
			List<string> states = new List<string>();

			// The panel is spawned during this broadcast, since the next line finds it without
			// running a frame.
			EventManager.Broadcast("UIGameLoadLevel", null, true, "Stage01-01");
			GameObject panel = UISystem.GetObject("LoadingScreenPanel");
			Assert.NotNull(panel);
			EventStateMachine sm = EventStateMachine.Get("LoadScreen");
			Assert.Equal("LoadScreen.Enter", sm.GetCurrentState().stateName);
			// Handlers are added while the machine is still in Enter, so the list records Loading
			// and then Close in order.
			sm.RegisterOnEnter("Loading", (prev, next) => states.Add(((EventState)next).stateName));
			sm.RegisterOnEnter("Close", (prev, next) => states.Add(((EventState)next).stateName));

			// Ten frames on, the level is still not loaded and no state was entered: loading waits
			// for the fade-in to reach Loading.
			EngineLoop.Run(10);
			Assert.NotEqual("Stage01-01", Application.loadedLevelName);
			Assert.Empty(states);
			Assert.False(APLoadScreen.isLoading);

			Assert.True(EngineLoop.RunUntil(() => Application.loadedLevelName == "Stage01-01", 30));
			Assert.Equal("LoadScreen.Loading", states[0]);
			Assert.True(EngineLoop.RunUntil(() => states.Count == 2, 10));
			Assert.Equal("LoadScreen.Close", sm.GetCurrentState().stateName);
			Assert.False(APLoadScreen.isLoading);

			// The panel stays for the rest of its minimum time, then goes.
			Assert.True(panel != null);
			// Unity's overloaded == reports a destroyed object as null, which is how the panel's
			// removal is seen.
			Assert.True(EngineLoop.RunUntil(() => panel == null, 40));
			Assert.Null(UISystem.GetObject("LoadingScreenPanel"));
		}

		[Fact]
		public void CloseAskedBeforeLoadingIsKeptAndSentAgainOnceLoading()
		{
			GameObject panel = Object.Instantiate(LoadScreenPrefab(false)) as GameObject;
			EventStateMachine sm = EventStateMachine.Get("LoadScreen");
			// One frame lets StartToEvent fire, starting the delayed fade-in.
			EngineLoop.Frame();

			// Enter may not go to Close: the request is refused but APLoadScreen keeps it.
			Assert.False(EventManager.Broadcast("LoadScreen.Close", null, true, string.Empty));
			Assert.Equal("LoadScreen.Enter", sm.GetCurrentState().stateName);
			// The held Close is not lost: once loading, the machine reaches Close by itself, with
			// no second Close broadcast.
			Assert.True(EngineLoop.RunUntil(() => APLoadScreen.isLoading, 20));
			Assert.True(EventManager.Broadcast("LoadScreenIsLoading", null, true, string.Empty));

			Assert.True(EngineLoop.RunUntil(() => sm.GetCurrentState().stateName == "LoadScreen.Close", 40));
			Assert.False(APLoadScreen.isLoading);
			Assert.True(panel != null);
		}

		[Fact]
		public void LoadingTextAddsItsDotsOneByOneAndStartsOver()
		{
			UILabel label = Make<UILabel>("Loading", l => l.text = "Loading");
			label.gameObject.AddComponent<LoadingText>().stepTime = 0.2f;
			List<string> seen = new List<string>();
			for (int i = 0; i < 60; i++)
			{
				EngineLoop.Frame();
				// Only changes are recorded, so seen holds each distinct text in turn.
				if (seen.Count == 0 || seen[^1] != label.text)
					seen.Add(label.text);
			}
			Assert.Equal(new[] { "Loading", "Loading.", "Loading..", "Loading...", "Loading", "Loading." }, seen.GetRange(0, 6).ToArray());
		}

		[Fact]
		public void LoadingTipsShowARandomTipAndChangeItEveryFiveSeconds()
		{
			UIKit.LoadTexts();
			LoadingTipsManager.instance = (LoadingTipsManager)UIKit.Csv("LoadingTipsManager");
			List<string> tips = UIKit.Listen("SetLoadingTips");
			List<string> shown = UIKit.Listen("ShowLoadingTips");
			GameObject node = new GameObject("TipsNode");
			UIKit.Child(node, "TipsLabel").AddComponent<UILabel>();
			node.AddComponent<LoadingTips>();

			List<string> all = new List<string>();
			foreach (DictionaryEntry tip in LoadingTipsManager.instance.LoadingTipsList)
				all.Add(ConversationTextManager.GetText(((LoadingTipsInfo)tip.Value).textKey, true));

			EngineLoop.Run(2);
			Assert.Contains("True:", shown);
			// Substring(5) drops the "True:" prefix of each recorded entry, leaving the tip text.
			string first = tips[^1].Substring(5);
			Assert.Contains(first, all);
			// The tip holds over 100 frames but has changed after 60 more.
			EngineLoop.Run(100);
			Assert.Equal(first, tips[^1].Substring(5));
			EngineLoop.Run(60);
			string second = tips[^1].Substring(5);
			Assert.Contains(second, all);
			Assert.NotEqual(first, second);
		}
	}
}
