/*
 * Tests the win result screen by building a ResultState panel with short scoring times and empty
 * event lists, sending it the events a won puzzle game sends, and running frames while
 * UIKit.Listen lists collect the UI events it raises as "paramBool:paramString". Listeners are
 * registered before ResultPanel and SendWin so that no early event is missed. The cases follow the
 * score and EXP count-up to the finish and the back button, a saved level-up, challenge-mode
 * trophy coins that wait for FirstAwardConfirm, and an extra-chapter reward that comes once, after
 * the level-up message is confirmed.
 */
using System.Collections.Generic;
using Telmeno;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>The win result screen (ResultState), fed by the events the puzzle game sends at a win.</summary>
	public class ResultTests : GameTest
	{
		/// <summary>The result panel of a stage scene, as its prefab held it.</summary>
		static ResultState ResultPanel()
		{
			return Make<ResultState>("ResultPanel", r =>
			{
				r.ScoringScoreTime = 1f;
				r.ScoringExpTime = 1f;
				// Every stage's enter or leave list gets an empty list from UIKit.Events, so none
				// of them is null.
				r.m_InitOnEnter = UIKit.Events();
				r.m_ScoreScoringOnEnter = UIKit.Events();
				r.m_LV_AnimOnEnter = UIKit.Events();
				r.m_LVUpOnEnter = UIKit.Events();
				r.m_ShareOnEnter = UIKit.Events();
				r.m_ShareOnLeave = UIKit.Events();
				r.m_FinishOnEnter = UIKit.Events();
			});
		}

		/// <summary>What the puzzle game tells the result screen after a win.</summary>
		static void SendWin(int score, int clearScore, int prevHigh, int exp)
		{
			Dictionary<string, object> info = new Dictionary<string, object>();
			info["scoretype"] = "gamenormal_win";
			// Only the clear score is nonzero, so the rest of the score shows as the arrow bonus:
			// score 2500 with clear 1000 gives "+1000" clear and "+1500" arrow.
			info["clearscore"] = clearScore;
			info["starscore"] = 0;
			info["thinktimescore"] = 0;
			info["enemydefeatscore"] = 0;
			EventManager.Broadcast("SetResultScore", null, true, score.ToString(), new object[] { info });
			EventManager.Broadcast("SetPrevHighScore", null, true, prevHigh.ToString());
			// The bool marks a new high score: 2500 against 1000 sends true with "2500"; 1200
			// against 1400 sends false with "1400".
			EventManager.Broadcast("SetResultHighScore", null, score > prevHigh, System.Math.Max(score, prevHigh).ToString());
			EventManager.Broadcast("SetResultExp", null, true, exp.ToString());
		}

		[Fact]
		public void WinCountsUpTheScoreAndExpThenFinishesAndBackGoesToTheMap()
		{
			MenuScene.BootToMainMenu();
			List<string> curr = UIKit.Listen("SetResultCurr");
			List<string> newHigh = UIKit.Listen("TweenNewHighScore");
			List<string> clearBonus = UIKit.Listen("ShowClearBonus");
			List<string> arrowBonus = UIKit.Listen("ShowArrowBonus");
			List<string> exp = UIKit.Listen("SetUIExp");
			List<string> addExp = UIKit.Listen("AddEXP");
			List<string> finish = UIKit.Listen("WinUnlockChallenge");
			List<string> toMap = UIKit.Listen("Win-Map");
			ResultPanel();
			SendWin(2500, 1000, 1000, 1250);

			EngineLoop.Run(16);
			// After 16 frames the count-up is part way: past the clear bonus of 1000 but not above
			// 1500, and EXP events still carry an empty string.
			Assert.InRange(int.Parse(curr[^1].Split(':')[1]), 1000, 1500);
			Assert.Empty(exp.FindAll(e => e != "False:"));
			Assert.Equal(new[] { "False:+1000" }, clearBonus);

			Assert.True(EngineLoop.RunUntil(() => finish.Count > 0, 120));
			// The count ends on the full score, and newHigh is heard once because 2500 beats 1000.
			Assert.Equal("False:2500", curr[^1]);
			Assert.Single(newHigh);
			Assert.Equal(new[] { "False:+1500" }, arrowBonus);
			Assert.Equal("False:+1250", exp[^1]);
			Assert.Single(addExp);

			EventManager.Broadcast("ResultBackButton");
			// The back button sends Win-Map once.
			Assert.Single(toMap);
		}

		[Fact]
		public void WinWhoseExpCrossesALevelSavesItAndShowsTheLevelUpMessage()
		{
			MenuScene.BootToMainMenu();
			List<string> lvUp = UIKit.Listen("ShowLvUpMsg");
			List<string> finish = UIKit.Listen("WinUnlockChallenge");

			// 400 EXP stays under level 2 (500): no message.
			SaveSlot.instance.SaveData(SaveSlot.savetype.TOTAL_HIGH_SCORE, 400);
			ResultState panel = ResultPanel();
			SendWin(1400, 1000, 0, 400);
			Assert.True(EngineLoop.RunUntil(() => finish.Count == 1, 200));
			Assert.Empty(lvUp);
			// LEVEL reads its default of 1 because no level-up was saved.
			Assert.Equal(1, SaveSlot.instance.GetData(SaveSlot.savetype.LEVEL, string.Empty, 1));
			// Destroyed so that only the next panel reacts to the next win.
			Object.Destroy(panel.gameObject);

			// 200 more make 600: level 2.
			SaveSlot.instance.SaveData(SaveSlot.savetype.TOTAL_HIGH_SCORE, 200);
			ResultPanel();
			SendWin(1200, 1000, 1400, 200);
			Assert.True(EngineLoop.RunUntil(() => lvUp.Count > 0, 200));
			Assert.Equal("$LevelUp_2$", ConversationTextManager.GetOverrideText("LevelTrans"));
			Assert.Equal(2, SaveSlot.instance.GetData(SaveSlot.savetype.LEVEL, string.Empty, 1));
		}

		[Fact]
		public void ChallengeWinShowsTheTrophyCoinsAndWaitsForTheFirstTrophyAward()
		{
			MenuScene.BootToMainMenu();
			Application.LoadLevel("Stage01-02");
			EngineLoop.Frame();
			// Set after loading the stage and before the panel is made, so the panel sees
			// challenge mode.
			GlobalValue.challengeFlag = true;
			List<string> multiply = UIKit.Listen("SetCoinMultiplyLabel");
			List<string> coinLabel = UIKit.Listen("SetLabelCoin");
			List<string> award = UIKit.Listen("SetFirstAwardLabel");
			List<string> amount = UIKit.Listen("SetTrophyAmount2");
			List<string> coinAnim = UIKit.Listen("SetGetCoinAnim");
			List<string> finish = UIKit.Listen("WinUnlockChallenge");
			ResultPanel();
			SendWin(3000, 1000, 3000, 1500);
			// Silver (rank 2) reached for the first time in challenge mode, from no trophy: 10 stars pay 20.
			EventManager.Broadcast("SetShowFirstTrophyAward", null, true, string.Empty, new object[] { 2, 0 });
			// The false coin event carries the star count 10 and the true one the paid 20; the
			// label then shows x2.0, which is 20 over 10.
			EventManager.Broadcast("SetResultCoin", null, false, "10");
			EventManager.Broadcast("SetResultCoin", null, true, "20");
			EventManager.Broadcast("SetResultRank", null, true, "2");

			Assert.True(EngineLoop.RunUntil(() => award.Count > 0, 200));
			Assert.Equal(new[] { "True:x2.0" }, multiply);
			Assert.Equal("True:20", coinLabel[^1]);
			Assert.Equal(new[] { "True:+30" }, award);
			Assert.Single(amount);
			Assert.Equal(new[] { "True:20" }, coinAnim);

			// Without FirstAwardConfirm nothing finishes, even after 90 frames.
			EngineLoop.Run(90);
			Assert.Empty(finish);
			EventManager.Broadcast("FirstAwardConfirm");
			Assert.True(EngineLoop.RunUntil(() => finish.Count > 0, 90));
			// After the confirm the coin animation shows 30.
			Assert.Equal("True:30", coinAnim[^1]);
		}

		[Fact]
		public void ExtraChapterRewardComesOnceAllItsStagesHaveThreeStarsAfterTheLevelUpMessage()
		{
			MenuScene.BootToMainMenu();
			GlobalValue.extraStageFlag = true;
			GlobalValue.currExtraChapter = "Extra01";
			GlobalValue.currExtraStage = "Extra01-05";
			foreach (string stage in new[] { "Extra01-01", "Extra01-02", "Extra01-03", "Extra01-04", "Extra01-05" })
				SaveSlot.instance.SaveData(SaveSlot.savetype.STARFOUND, stage == "Extra01-03" ? 2 : 3, stage);
			SaveSlot.instance.SaveData(SaveSlot.savetype.LEVEL, 3);
			List<string> rewardPanel = UIKit.Listen("LoadExtraRewardPanel");
			List<string> rewardAmount = UIKit.Listen("SetRewardAmount");
			List<string> lvUp = UIKit.Listen("ShowLvUpMsg");
			List<string> finish = UIKit.Listen("WinUnlockChallenge");

			// One stage still under three stars: no reward.
			ResultState panel = ResultPanel();
			SendWin(2000, 1000, 2000, 1000);
			Assert.True(EngineLoop.RunUntil(() => finish.Count == 1, 200));
			Assert.Empty(rewardPanel);
			Object.Destroy(panel.gameObject);

			// All at three stars, and the player went up a level on the way.
			SaveSlot.instance.SaveData(SaveSlot.savetype.STARFOUND, 3, "Extra01-03");
			panel = ResultPanel();
			SendWin(2000, 1000, 2000, 1000);
			// The reward waits until the level-up message is confirmed.
			EventManager.Broadcast("OpenLevelUpMsg");
			Assert.True(EngineLoop.RunUntil(() => lvUp.Count > 0, 200));
			Assert.Equal(new[] { "True:Level_Up_Msg" }, lvUp);
			Assert.Equal("$LevelUp_3$", ConversationTextManager.GetOverrideText("LevelTrans"));
			EngineLoop.Run(30);
			Assert.Empty(rewardPanel);
			EventManager.Broadcast("LevelUpConfirm");
			EngineLoop.Run(2);
			// LevelUpConfirm lets the reward panel load within two frames, paying 500 coins.
			Assert.Single(rewardPanel);
			Assert.Equal(new[] { "True:x500" }, rewardAmount);
			Assert.Equal("500", MoneyMgr.Get());
			EngineLoop.Run(30);
			// Finish is still the first win's count of one: the second win's finish waits for
			// ExtraRewardConfirm.
			Assert.Single(finish);
			EventManager.Broadcast("ExtraRewardConfirm");
			Assert.True(EngineLoop.RunUntil(() => finish.Count == 2, 10));
			Object.Destroy(panel.gameObject);

			// Replaying the chapter gives it no second time.
			ResultPanel();
			SendWin(2000, 1000, 2000, 1000);
			// The third win finishes with no second reward panel and no change to the money.
			Assert.True(EngineLoop.RunUntil(() => finish.Count == 3, 200));
			Assert.Single(rewardPanel);
			Assert.Equal("500", MoneyMgr.Get());
		}
	}
}
