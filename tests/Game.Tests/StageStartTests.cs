using System.Collections.Generic;
using Telmeno;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>Stage info and the stage start through APUIGame, paid in energy from the level table.</summary>
	public class StageStartTests : GameTest
	{
		[Fact]
		public void StageButtonShowsTheStageInfoAndPlayPaysItsEnergyAndLoadsTheStage()
		{
			MenuScene.BootToMainMenu();
			EnergyManager.SetCurrEnergy(5);
			SaveSlot.instance.SaveData(SaveSlot.savetype.UNLOCK, 1, "Stage01-02");
			List<string> info = UIKit.Listen("LoadStageInfo");
			List<string> name = UIKit.Listen("SetStageName_StageInfoPanel");
			List<string> cost = UIKit.Listen("SetPlayEnergy");
			List<string> challenge = UIKit.Listen("ActiveChallengeButton");
			List<string> closed = UIKit.Listen("DestroyStageInfoPanel");
			List<string> life = UIKit.Listen("SetLifeNumber");

			// A stage button of the map panel, named after its stage, asks for the stage's info panel.
			UICamera.Click(UIKit.Button("Stage01-02", "ActiveStageInfo"));
			Assert.Single(info);
			EventManager.Broadcast("StageInfoStart");
			Assert.Equal(new[] { "True:Stage01-02" }, name);
			Assert.Equal(new[] { "True:3" }, cost);
			Assert.Equal(new[] { "False:" }, challenge);

			EventManager.Broadcast("StageInfo-Play", null, false, string.Empty);
			Assert.Equal(2, EnergyManager.GetCurrEnergy());
			Assert.Equal("True:2", life[^1]);
			Assert.Single(closed);
			Assert.True(EngineLoop.RunUntil(() => Application.loadedLevelName == "Stage01-02", 10));
			Assert.False(GlobalValue.challengeFlag);
		}

		[Fact]
		public void WithoutTheEnergyNothingStartsAndThreeStarsOrAResumeCostLess()
		{
			MenuScene.BootToMainMenu();
			EnergyManager.SetCurrEnergy(2);
			List<string> noLife = UIKit.Listen("LoadNoLifeWithoutBook");
			List<string> noLifeBook = UIKit.Listen("LoadNoLifePanel");
			List<string> loads = UIKit.Listen("UIGameLoadLevel");
			List<string> cost = UIKit.Listen("SetPlayEnergy");

			// Stage01-03 costs 3: with 2 the no-energy panel comes (the one with the energy book
			// once the energy tutorial is done) and the energy stays.
			EventManager.Broadcast("ActiveStageInfo", null, true, "Stage01-03");
			EventManager.Broadcast("StageInfo-Play", null, false, string.Empty);
			Assert.Single(noLife);
			SaveSlot.instance.SaveData(SaveSlot.savetype.UNLOCK, 1, "EnergyTutorial");
			EventManager.Broadcast("StageInfo-Play", null, false, string.Empty);
			Assert.Single(noLifeBook);
			Assert.Empty(loads);
			Assert.Equal(2, EnergyManager.GetCurrEnergy());

			// With three stars the stage shows and charges its lower cost; the challenge costs 5.
			SaveSlot.instance.SaveData(SaveSlot.savetype.STARFOUND, 3, "Stage01-03");
			EventManager.Broadcast("StageInfoStart");
			Assert.Equal(new[] { "True:1" }, cost);
			EventManager.Broadcast("StageInfo-Play", null, true, string.Empty);
			Assert.Equal(2, noLifeBook.Count);
			Assert.True(GlobalValue.challengeFlag);
			EventManager.Broadcast("StageInfo-Play", null, false, string.Empty);
			Assert.Equal(1, EnergyManager.GetCurrEnergy());
			Assert.Equal(new[] { "True:Stage01-03" }, loads);

			// A stage left in play is resumed from the chapter screen's dialog without paying again.
			Assert.True(EngineLoop.RunUntil(() => Application.loadedLevelName == "Stage01-03", 10));
			MenuScene.Menu();
			EngineLoop.Frame();
			SaveSlot.instance.SaveData(SaveSlot.savetype.CURRENT_PLAYING_STAGE2, "Stage01-04", "StageName");
			EventManager.Broadcast("RevertStage");
			Assert.Equal(1, EnergyManager.GetCurrEnergy());
			Assert.Equal("True:Stage01-04", loads[^1]);
		}
	}
}
