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
		static DateTime SavedHeartTimer()
		{
			return DateTime.Parse((string)SaveSlot.instance.GetData(SaveSlot.savetype.HEART_TIMER));
		}

		[Fact]
		public void StageStartSpendsEnergyThatTheHeartClockWinsBack()
		{
			MenuScene.BootToMainMenu();
			HeartManager hearts = new GameObject("Hearts").AddComponent<HeartManager>();
			EngineLoop.Frame();
			Assert.Equal(5, EnergyManager.GetCurrEnergy());

			List<string> noLife = UIKit.Listen("LoadNoLifeWithoutBook");
			EventManager.Broadcast("ActiveStageInfo", null, true, "Stage01-01");
			EventManager.Broadcast("StageInfo-Play", null, false, string.Empty);
			Assert.Equal(5 - LevelInfoManager.instance.GetPlayEnergy("Stage01-01"), EnergyManager.GetCurrEnergy());
			Assert.Equal(2, HeartManager.m_playerLife);
			Assert.True(EngineLoop.RunUntil(() => Application.loadedLevelName == "Stage01-01", 30));
			Assert.True(hearts == null);

			// One short of another start: refused, nothing spent.
			EventManager.Broadcast("StageInfo-Play", null, false, string.Empty);
			Assert.Single(noLife);
			Assert.Equal(2, EnergyManager.GetCurrEnergy());

			// The player comes back 3700 s after the heart clock last started.
			DateTime playedAt = SavedHeartTimer();
			SaveSlot.instance.SaveData(SaveSlot.savetype.HEART_TIMER, playedAt.AddSeconds(-3700).ToString());
			List<string> clock = UIKit.Listen("SetHeartTimer");
			new GameObject("Hearts").AddComponent<HeartManager>();
			EngineLoop.Run(2);
			Assert.Equal(4, EnergyManager.GetCurrEnergy());
			// Whole periods are taken off the clock; the 100 s left over count toward the next.
			Assert.Equal(playedAt.AddSeconds(-100), SavedHeartTimer());
			Assert.StartsWith("True:28:", clock[^1]);
		}

		[Fact]
		public void LosingALifeFromFullRestartsTheHeartClock()
		{
			MenuScene.BootToMainMenu();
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
			List<string> bar = UIKit.Listen("ShowEnergyBar");
			new GameObject("EnergyBar").AddComponent<EnergyBarManager>();
			EngineLoop.Run(2);
			Assert.Empty(bar);

			UISystem.RegisterObject(menu, "MenuSidePanel");
			EngineLoop.Run(2);
			Assert.Equal(new[] { "True:" }, bar);

			UISystem.RegisterObject(avatar, "AvatarPanel");
			EngineLoop.Run(2);
			Assert.Equal(new[] { "True:", "False:" }, bar);
		}

		[Fact]
		public void CountDownManagerClearsTheDailyFriendEnergyOnceAMinuteAfterTheDayTurns()
		{
			MenuScene.BootToMainMenu();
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
			MenuScene.BootToMainMenu();
			List<object> calls = new List<object>();
			int twice = TimerManager.instance.register(1f, p => calls.Add(p), 2, true, "twice");
			int forever = TimerManager.instance.register(10f, p => calls.Add(p), -1, true, "forever");
			// Without the delay a timer calls back at once.
			int now = TimerManager.instance.register(10f, p => calls.Add(p), 1, false, "now");
			Assert.False(TimerManager.instance.checkEventExist(twice));

			TimeManager.Pause("DebugMenu");
			EngineLoop.Run(31);
			Assert.Equal(new object[] { "now", "twice" }, calls);
			Assert.True(TimerManager.instance.checkEventExist(twice));
			Assert.False(TimerManager.instance.checkEventExist(now));

			// A one-off shorter wait, as the main menu asks for when the extra stages open early.
			TimerManager.instance.setTimerInfo(forever, 10f, 1.5f);
			EngineLoop.Run(45);
			Assert.Equal(new object[] { "now", "twice", "forever", "twice" }, calls);
			Assert.False(TimerManager.instance.checkEventExist(twice));

			TimerManager.instance.unregister(forever);
			EngineLoop.Run(300);
			Assert.Equal(4, calls.Count);
			Assert.False(TimerManager.instance.checkEventExist(forever));
		}
	}
}
