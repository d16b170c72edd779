using System;
using System.Collections.Generic;
using Telmeno;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// Energy and timers: the energy a stage start spends (APUIGame), the hearts HeartManager gives
	/// back on its 30-minute clock, EnergyBarManager's bar, CountDownManager's day check and the
	/// timers StageEntry runs through TimerManager.
	/// </summary>
	public class EnergyTests : GameTest
	{
		static GameObject BootToMainMenu()
		{
			GameObject entry = Boot.CreateBootScene();
			Assert.True(Boot.RunToMainMenu());
			return entry;
		}

		static DateTime SavedHeartTimer()
		{
			return DateTime.Parse((string)SaveSlot.instance.GetData(SaveSlot.savetype.HEART_TIMER));
		}

		[Fact]
		public void StageStartSpendsEnergyThatTheHeartClockWinsBack()
		{
			BootToMainMenu();
			HeartManager hearts = new GameObject("Hearts").AddComponent<HeartManager>();
			EngineLoop.Frame();
			Assert.Equal(5, EnergyManager.GetCurrEnergy());

			using (HeardEvents noLife = new HeardEvents("LoadNoLifeWithoutBook"))
			{
				EventManager.Broadcast("ActiveStageInfo", null, true, "Stage01-01");
				EventManager.Broadcast("StageInfo-Play", null, false, string.Empty);
				Assert.Equal(5 - LevelInfoManager.instance.GetPlayEnergy("Stage01-01"), EnergyManager.GetCurrEnergy());
				Assert.Equal(2, HeartManager.m_playerLife);
				Assert.True(EngineLoop.RunUntil(() => Application.loadedLevelName == "Stage01-01", 30));
				Assert.True(hearts == null);

				// One short of another start: refused, nothing spent.
				EventManager.Broadcast("StageInfo-Play", null, false, string.Empty);
				Assert.Single(noLife.Strings);
				Assert.Equal(2, EnergyManager.GetCurrEnergy());
			}

			// The player comes back 3700 s after the heart clock last started.
			DateTime playedAt = SavedHeartTimer();
			SaveSlot.instance.SaveData(SaveSlot.savetype.HEART_TIMER, playedAt.AddSeconds(-3700).ToString());
			using (HeardEvents clock = new HeardEvents("SetHeartTimer"))
			{
				new GameObject("Hearts").AddComponent<HeartManager>();
				EngineLoop.Run(2);
				Assert.Equal(4, EnergyManager.GetCurrEnergy());
				// Whole periods are taken off the clock; the 100 s left over count toward the next.
				Assert.Equal(playedAt.AddSeconds(-100), SavedHeartTimer());
				Assert.StartsWith("28:", clock.Strings[clock.Strings.Count - 1]);
			}
		}

		[Fact]
		public void LosingALifeFromFullRestartsTheHeartClock()
		{
			BootToMainMenu();
			SaveSlot.instance.SaveData(SaveSlot.savetype.FIRST_STARTUP, 1);
			EnergyManager.SetCurrEnergy(5);
			DateTime longAgo = DateTime.Now.AddSeconds(-1000);
			SaveSlot.instance.SaveData(SaveSlot.savetype.HEART_TIMER, longAgo.ToString());
			new GameObject("Hearts").AddComponent<HeartManager>();
			EngineLoop.Frame();

			EventManager.Broadcast("SubtractPlayerLife", null, true, string.Empty);
			Assert.Equal(4, EnergyManager.GetCurrEnergy());
			DateTime restarted = SavedHeartTimer();
			Assert.True((DateTime.Now - restarted).TotalSeconds < 2);

			// Below full the clock keeps running.
			EventManager.Broadcast("SubtractPlayerLife", null, true, string.Empty);
			Assert.Equal(3, EnergyManager.GetCurrEnergy());
			Assert.Equal(restarted, SavedHeartTimer());
		}

		[Fact]
		public void EnergyBarShowsOverTheMenuPanelsButNotOverTheAvatarStore()
		{
			GameObject menu = new GameObject("MenuSidePanel");
			GameObject avatar = new GameObject("AvatarPanel");
			using (HeardEvents bar = new HeardEvents("ShowEnergyBar"))
			{
				new GameObject("EnergyBar").AddComponent<EnergyBarManager>();
				EngineLoop.Run(2);
				Assert.Empty(bar.Bools);

				UISystem.RegisterObject(menu, "MenuSidePanel");
				EngineLoop.Run(2);
				Assert.Equal(new[] { true }, bar.Bools);

				UISystem.RegisterObject(avatar, "AvatarPanel");
				EngineLoop.Run(2);
				Assert.Equal(new[] { true, false }, bar.Bools);
			}
			UISystem.UnregisterObject(menu, "MenuSidePanel");
			UISystem.UnregisterObject(avatar, "AvatarPanel");
		}

		[Fact]
		public void CountDownManagerClearsTheDailyFriendEnergyOnceAMinuteAfterTheDayTurns()
		{
			BootToMainMenu();
			string yesterday = DateTime.Today.AddDays(-1).ToString();
			SaveSlot.instance.SaveData(SaveSlot.savetype.PLAY_TIME, yesterday);
			SaveSlot.instance.SaveData(SaveSlot.savetype.SEND_FRIEND_ENERGY, "friend-1");

			// The date is looked at once a minute of real time from the manager's start.
			EngineLoop.RunUntil(() => Time.realtimeSinceStartup >= 59f, 3000);
			Assert.Equal(yesterday, SaveSlot.instance.GetData(SaveSlot.savetype.PLAY_TIME));

			EngineLoop.RunUntil(() => Time.realtimeSinceStartup >= 61f, 3000);
			Assert.Equal(DateTime.Today.ToString(), SaveSlot.instance.GetData(SaveSlot.savetype.PLAY_TIME));
			Assert.Equal(0, SaveSlot.instance.GetData(SaveSlot.savetype.SEND_FRIEND_ENERGY));
		}

		[Fact]
		public void StageEntryRunsTimersOnRealTimeUntilTheirRepeatsAreUsed()
		{
			BootToMainMenu();
			List<object> calls = new List<object>();
			int twice = TimerManager.instance.register(1f, p => calls.Add(p), 2, true, "twice");
			int forever = TimerManager.instance.register(10f, p => calls.Add(p), -1, true, "forever");
			Assert.False(TimerManager.instance.checkEventExist(twice));

			TimeManager.Pause("DebugMenu");
			EngineLoop.Run(31);
			Assert.Equal(new object[] { "twice" }, calls);
			Assert.True(TimerManager.instance.checkEventExist(twice));

			// A one-off shorter wait, as the main menu asks for when the extra stages open early.
			TimerManager.instance.setTimerInfo(forever, 10f, 1.5f);
			EngineLoop.Run(45);
			Assert.Equal(new object[] { "twice", "forever", "twice" }, calls);
			Assert.False(TimerManager.instance.checkEventExist(twice));

			TimerManager.instance.unregister(forever);
			EngineLoop.Run(300);
			Assert.Equal(3, calls.Count);
			Assert.False(TimerManager.instance.checkEventExist(forever));
		}
	}

	/// <summary>
	/// Hears one event while alive, broadcast or (given a target) sent to that object, and stops
	/// listening when disposed, so nothing is left behind in the game's static event tables.
	/// </summary>
	sealed class HeardEvents : IDisposable
	{
		readonly string m_eventID;
		readonly GameObject m_target;
		public readonly List<bool> Bools = new List<bool>();
		public readonly List<string> Strings = new List<string>();
		public readonly List<object[]> Extras = new List<object[]>();
		public readonly List<UnityEngine.Object> Sources = new List<UnityEngine.Object>();

		public HeardEvents(string eventID, GameObject target = null)
		{
			m_eventID = eventID;
			m_target = target;
			if (target != null)
				EventManager.AddObjectEventListener(target, m_eventID, OnEvent);
			else
				EventManager.AddEventListener(null, m_eventID, OnEvent);
		}

		bool OnEvent(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX)
		{
			Bools.Add(paramBool);
			Strings.Add(paramString);
			Extras.Add(paramEX);
			Sources.Add(origSource);
			return true;
		}

		public void Dispose()
		{
			if (m_target != null)
				EventManager.RemoveObjectEventListener(m_target, m_eventID, OnEvent);
			else
				EventManager.RemoveEventListener(null, m_eventID, OnEvent);
		}
	}
}
