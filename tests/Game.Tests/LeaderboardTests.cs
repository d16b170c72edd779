/*
 * Runs the leaderboard path end to end against the ServiceEmulator. Other players log in and post
 * scores from their own emulator instances, then this player logs in with Facebook friends, boots
 * to the main menu and posts a score. The tests read what the leaderboard UIs were told through
 * UIKit.Listen: friend rows ranked by score for a normal stage and one spawned row per player for
 * an extra stage. They also check the like counts returned by the server for a stage.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Facebook;
using UnityEngine;
using Xunit;
using State = ServerSessionMgr.ServerSessionState;

namespace Game.Tests
{
	public class LeaderboardTests : GameTest
	{
		/// <summary>Another player, on their own device: logs in with Facebook and plays a stage.</summary>
		private static void OtherPlayerScores(string fbId, string level, int score)
		{
			ServiceEmulator device = new ServiceEmulator();
			device.handleMsg(new ULogin() { m_sMachine_ID = fbId, m_sFB_ID = fbId, m_sPlatform = "GooglePlay" }.ToPack());
			device.handleMsg(new UStageLevelRequest() { m_sLevel = level, m_sScore = score, m_sStar = 1, m_sExp = 10, m_sCup = 0 }.ToPack());
		}

		/// <summary>Logs in with Facebook and these friends, then plays the stage for the score.</summary>
		private static void PlayWithFriends(string level, int score, params string[] friends)
		{
			List<(string id, string name)> list = new List<(string id, string name)>();
			foreach (string friend in friends)
				list.Add((friend, friend.Substring(3)));
			FB.StandInLogIn("fb-me", "Me", list.ToArray());
			Boot.CreateBootScene();
			// Up to 900 frames for Facebook and the server session both to reach PLAYING with the
			// main menu loaded.
			Assert.True(EngineLoop.RunUntil(() => FBMgr.instance.GetCurrState() == FBMgr.FB_State.PLAYING
				&& ServerSessionMgr.GetCurrState() == State.PLAYING && Application.loadedLevelName == "MainMenu", 900));
			// The friends' pictures are in (they come from Facebook, not from the game server).
			foreach (string friend in friends)
				FBMgr.instance.SetFriendPicture(friend, new Texture2D(8, 8));

			// The stage is loaded and given a frame before the result is broadcast, score first,
			// then three more values, with three frames left for the upload.
			Application.LoadLevel(level);
			EngineLoop.Frame();
			Telmeno.EventManager.Broadcast("SetResultScoreToServer", null, true, string.Empty, new object[] { score, 2, 30, 0 });
			EngineLoop.Run(3);
		}

		[Fact]
		public void StageLeaderboardRanksMeWithTheFriendsWhoPlayedIt()
		{
			// Ann and bob played Stage01-02, while cyd only played Stage01-01 and must not appear
			// on this board.
			OtherPlayerScores("fb-ann", "Stage01-02", 900);
			OtherPlayerScores("fb-bob", "Stage01-02", 1500);
			OtherPlayerScores("fb-cyd", "Stage01-01", 5000);
			PlayWithFriends("Stage01-02", 1200, "fb-ann", "fb-bob", "fb-cyd");

			Make<APUIGame>("UIGame");
			Telmeno.EventManager.Broadcast("ActiveStageInfo", null, true, "Stage01-02");
			// Size 7 so rows 1 to 6 are indexed by their own number; slot 0 stays null.
			List<string>[] names = new List<string>[7];
			List<string>[] scores = new List<string>[7];
			for (int i = 1; i <= 6; i++)
			{
				names[i] = UIKit.Listen("SetFriendName" + i);
				scores[i] = UIKit.Listen("SetFriendScore" + i);
			}
			List<string> hidden = UIKit.Listen("HideFriendRank4");
			List<string> bobSend = UIKit.Listen("HideSendButton1");
			List<string> mySend = UIKit.Listen("HideSendButton2");

			Make<Leaderboard>("Leaderboard");
			// Waits up to 300 frames for the third row's score to be set.
			Assert.True(EngineLoop.RunUntil(() => scores[3].Count > 0, 300));
			// Each message reads as bool:text; the order bob 1500, Me 1200, ann 900 is by score,
			// with this player ranked among the friends.
			Assert.Equal(new[] { "True:bob", "True:Me", "True:ann" }, new[] { names[1][0], names[2][0], names[3][0] });
			Assert.Equal(new[] { "True:1500", "True:1200", "True:900" }, new[] { scores[1][0], scores[2][0], scores[3][0] });
			// Only three players played the stage, so row 4 gets no name and its hide message is
			// heard twice.
			Assert.Empty(names[4]);
			Assert.Equal(2, hidden.Count);
			// Energy can be sent to a friend it was not sent to yet, never to myself.
			Assert.Equal("False:", bobSend[0]);
			Assert.Equal("True:", mySend[0]);
			Assert.True(ServerSessionMgr.LeaderboardData.ContainsKey("Stage01-02"));
		}

		[Fact]
		public void ExtraStageLeaderboardSpawnsARowPerPlayerBestFirst()
		{
			// A player's upload made the extra stage.
			new ServiceEmulator().handleMsg(new UUploadLevel() { m_sChapterName = "SkyCity", m_sStageName = "Sky-01",
				m_dData = new Dictionary<string, object>() { { "GroundWidth", 4 } }, m_iGold = 50, m_iDifficulty = 1 }.ToPack());
			OtherPlayerScores("fb-dee", "Sky-01", 700);
			OtherPlayerScores("fb-eve", "Sky-01", 2000);
			// With the flag set, PlayWithFriends' ExtraStage run posts for Sky-01; the flag is
			// cleared before the board is built.
			GlobalValue.extraStageFlag = true;
			GlobalValue.currExtraStage = "Sky-01";
			PlayWithFriends("ExtraStage", 1000, "fb-dee", "fb-eve");
			GlobalValue.extraStageFlag = false;

			List<string> rank = UIKit.Listen("GetFriendListResponse");
			// The row template, with a crown its object event shows (its collider stands for it).
			GameObject row = new GameObject("UserRow");
			Telmeno.EventToEnable crown = Make<Telmeno.EventToEnable>("Crown", c =>
			{
				c.m_eventID = "SetExtraRankCrown";
				c.m_onlyObjectEvent = true;
				c.useParamBool = true;
				c.targetComp = new Component[] { c.gameObject.AddComponent<BoxCollider>() };
			});
			crown.transform.parent = row.transform;
			crown.collider.enabled = false;
			Leaderboard_ExtraStage board = Make<Leaderboard_ExtraStage>("ExtraLeaderboard", b => b.userDataObj = row);
			GameObject grid = new GameObject("Grid", typeof(UIGrid));
			grid.transform.parent = board.transform;

			Assert.True(EngineLoop.RunUntil(() => rank.Count > 0, 300));
			// Eve 2000, this player 1000 and dee 700 give three rows, and only the first, the
			// best, has its crown switched on.
			Assert.Equal(3, grid.transform.childCount);
			Assert.True(grid.transform.GetChild(0).GetComponentInChildren<BoxCollider>().enabled);
			Assert.False(grid.transform.GetChild(1).GetComponentInChildren<BoxCollider>().enabled);
		}

		[Fact]
		public void ALikeGoesToTheServerForTheStagePlayed()
		{
			MenuScene.BootToMainMenu();
			string level = "Stage01-01";
			Application.LoadLevel(level);
			EngineLoop.Frame();
			// Extras keeps each message's extra arguments; the first argument of each reply is the
			// like data.
			List<object[]> likeRank = UIKit.Listen("GetLevelLikeRankFromServer").Extras;

			// The request must be accepted, and its reply is read two frames later.
			Assert.True(ServerSessionMgr.GetLevelLikerank(level));
			EngineLoop.Run(2);
			IDictionary before = (IDictionary)likeRank[0][0];
			int likes = Convert.ToInt32(before["like"]);
			// Before this player likes the stage likerank is 0; after the like it is 1 and the
			// like count has grown by one.
			Assert.Equal(0, Convert.ToInt32(before["likerank"]));

			LikeButton button = Make<LikeButton>("LikeButton");
			EngineLoop.Frame();
			// The LikeButton exists a frame before LikeValue "1" is broadcast to it.
			Telmeno.EventManager.Broadcast("LikeValue", null, true, "1");
			EngineLoop.Run(2);
			Assert.True(ServerSessionMgr.GetLevelLikerank(level));
			EngineLoop.Run(2);
			IDictionary after = (IDictionary)likeRank[1][0];
			Assert.Equal(likes + 1, Convert.ToInt32(after["like"]));
			Assert.Equal(1, Convert.ToInt32(after["likerank"]));
		}
	}
}
