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
			info["clearscore"] = clearScore;
			info["starscore"] = 0;
			info["thinktimescore"] = 0;
			info["enemydefeatscore"] = 0;
			EventManager.Broadcast("SetResultScore", null, true, score.ToString(), new object[] { info });
			EventManager.Broadcast("SetPrevHighScore", null, true, prevHigh.ToString());
			EventManager.Broadcast("SetResultHighScore", null, score > prevHigh, System.Math.Max(score, prevHigh).ToString());
			EventManager.Broadcast("SetResultExp", null, true, exp.ToString());
		}

		static string Last(List<string> heard)
		{
			return heard.Count > 0 ? heard[heard.Count - 1] : null;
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
			Assert.InRange(int.Parse(Last(curr).Split(':')[1]), 1000, 1500);
			Assert.Empty(exp.FindAll(e => e != "False:"));
			Assert.Equal(new[] { "False:+1000" }, clearBonus);
			Assert.Equal(new[] { "False:+1500" }, arrowBonus);

			Assert.True(EngineLoop.RunUntil(() => finish.Count > 0, 120));
			Assert.Equal("False:2500", Last(curr));
			Assert.Single(newHigh);
			Assert.Equal("False:+1250", Last(exp));
			Assert.Single(addExp);

			EventManager.Broadcast("ResultBackButton");
			Assert.Single(toMap);
		}
	}
}
