/*
 * Follows the Facebook side through FBMgr's state: init at boot with nobody logged in, a login at
 * boot that fetches the profile and friends, a mail panel built by RevMessageMgr from requests
 * fetched into the save slot, chapters unlocked by keys friends give, and a login started from
 * inside the game. FB calls set up the account, its friends and the incoming requests before boot.
 * UIKit.Log records the named events in heard as "event:bool:param" entries for the asserts.
 */
using System.Collections;
using System.Collections.Generic;
using Telmeno;
using UnityEngine;
using Xunit;
using FBState = FBMgr.FB_State;

namespace Game.Tests
{
	public class FacebookTests : GameTest
	{
		/// <summary>
		/// Each test fills heard anew through UIKit.Log with the event names it watches.
		/// </summary>
		List<string> heard;

		[Fact]
		public void InitReachesInitedWithNobodyLoggedIn()
		{
			heard = UIKit.Log(null, "GetFbDataFinish");
			Boot.CreateBootScene();

			// Init is asynchronous, so the loop polls for up to 300 frames.
			Assert.True(EngineLoop.RunUntil(() => FBMgr.instance.isInited, 300));
			EngineLoop.Run(10);

			Assert.Equal(FBState.LOGIN, FBMgr.instance.GetCurrState());
			Assert.False(FBMgr.instance.CheckLogin());
			Assert.False(GlobalValue.facebookLoginFlag);
			Assert.Empty(FBMgr.instance.AllFriendsID);
			Assert.Empty(heard);
			// The server login waits for the init and then goes on without Facebook.
			Assert.True(Boot.RunToMainMenu());
			Assert.Equal(FBState.LOGIN, FBMgr.instance.GetCurrState());
		}

		[Fact]
		public void LoggedInUserGetsProfileAndFriendsAtBoot()
		{
			FB.StandInLogIn("1001", "Ann", ("2001", "Bob"), ("2002", "Cat"));
			heard = UIKit.Log(null, "GetFbDataFinish");
			Boot.CreateBootScene();

			Assert.True(EngineLoop.RunUntil(() => FBMgr.instance.GetCurrState() == FBState.PLAYING, 600));
			EngineLoop.Run(5);

			Assert.True(GlobalValue.facebookLoginFlag);
			Assert.Equal("Ann", FBMgr.instance.m_sFbName);
			Assert.Equal("Bob", FBMgr.instance.GetFriendName("2001"));
			Assert.Equal("Cat", FBMgr.instance.GetFriendName("2002"));
			// The friends come first and the player's own id 1001 is appended last.
			Assert.Equal(new object[] { "2001", "2002", "1001" }, FBMgr.instance.AllFriendsID.ToArray());
			Assert.NotNull(FBMgr.instance.m_spicture);
			Assert.Single(heard, "GetFbDataFinish:True:");
			Assert.True(Boot.RunToMainMenu());
			Assert.Equal(ServerSessionMgr.ServerSessionState.PLAYING, ServerSessionMgr.GetCurrState());
		}

		/// <summary>
		/// reqtype tells an energy gift from an ask for energy.
		/// </summary>
		const string EnergyGift = "{\"reqtype\":\"energy\",\"lettertype\":\"1\",\"unlockkey\":\"\"}";
		const string EnergyAsk = "{\"reqtype\":\"ask_energy\",\"lettertype\":\"1\",\"unlockkey\":\"\"}";

		/// <summary>
		/// Ann is logged in and has mail from Bob (energy) and Cat (asking for energy), fetched into
		/// the save slot; the mail panel lists one row per mail. Returns the rows, Bob's first.
		/// </summary>
		List<fbmsginfo> OpenMailWithTwoRequests()
		{
			FB.StandInLogIn("1001", "Ann", ("2001", "Bob"), ("2002", "Cat"));
			FB.StandInReceiveRequest("2001", "MailBoxGetEnergy", EnergyGift);
			FB.StandInReceiveRequest("2002", "MailBoxGetRequestEnergy", EnergyAsk);
			new GameObject("StageEntry").AddComponent<FacebookConnect>();
			heard = UIKit.Log(null, "RecoverPlayerLife", "SetMailNumLabel");
			EngineLoop.Frame();

			FBMgr.instance.GetReq();
			EngineLoop.Run(3);
			// Both requests are now held in the save slot.
			Assert.Equal(2, SaveSlot.instance.GetTotalReqCount());

			// The mail panel as its prefab holds it: a grid with the row template in it.
			EventManager.Broadcast("OpenFBMsgPanel", null);
			RevMessageMgr panel = Make<RevMessageMgr>("FBMsgPanel", m =>
			{
				GameObject grid = new GameObject("Grid", typeof(UIGrid));
				grid.transform.parent = m.transform;
				m.SpawnObj = new GameObject("MailRow", typeof(UIToggle), typeof(fbmsginfo));
				m.SpawnObj.transform.parent = grid.transform;
				new GameObject("Text", typeof(UILabel)).transform.parent = m.SpawnObj.transform;
			});
			EngineLoop.Run(2);

			List<fbmsginfo> rows = new List<fbmsginfo>(panel.GetComponentsInChildren<fbmsginfo>());
			// Sorting by sender id makes rows[0] Bob's and rows[1] Cat's, whatever order the rows
			// were spawned in.
			rows.Sort((a, b) => string.CompareOrdinal(a.m_fromFBId, b.m_fromFBId));
			Assert.Equal(new[] { "2001", "2002" }, rows.ConvertAll(r => r.m_fromFBId).ToArray());
			return rows;
		}

		[Fact]
		public void TickedMailIsAcceptedEachByItsKind()
		{
			List<fbmsginfo> rows = OpenMailWithTwoRequests();

			// A click ticks a row's toggle.
			UICamera.Click(rows[0].gameObject);
			UICamera.Click(rows[1].gameObject);
			EventManager.Broadcast("FacebookMgrAccept", null);
			EngineLoop.Run(3);

			// Bob's energy is taken, Cat gets energy back, and both mails are gone.
			Assert.Single(heard, "RecoverPlayerLife:True:");
			// Bob's gift recovers life, while Cat's ask is answered by a single energy request
			// sent to 2002.
			Dictionary<string, object> sent = Assert.Single(FB.StandInSentRequests);
			Assert.Equal(new[] { "2002" }, (string[])sent["to"]);
			Assert.Contains("\"reqtype\":\"energy\"", (string)sent["data"]);
			Assert.Equal(0, SaveSlot.instance.GetTotalReqCount());
			Assert.Equal("SetMailNumLabel:True:0", heard[^1]);
		}

		[Fact]
		public void MailUntickedAfterTickingAllIsLeftOut()
		{
			List<fbmsginfo> rows = OpenMailWithTwoRequests();

			EventManager.Broadcast("FBMsgCheckAll", null);
			Assert.True(rows[0].toggle.value && rows[1].toggle.value);
			// Clicking Cat's row after checking all unticks it, so only Bob's mail is accepted and
			// Cat's "2002_ask_energy" request is kept.
			UICamera.Click(rows[1].gameObject);
			EventManager.Broadcast("FacebookMgrAccept", null);
			EngineLoop.Run(3);

			Assert.Single(heard, "RecoverPlayerLife:True:");
			Assert.Empty(FB.StandInSentRequests);
			Assert.Equal("2002_ask_energy", Assert.Single(SaveSlot.instance.GetFBreqs()).Key);
		}

		[Fact]
		public void AcceptedEnergyMailRecoversTheHeartsAndAnAskDoesNot()
		{
			List<fbmsginfo> rows = OpenMailWithTwoRequests();
			new GameObject("Hearts").AddComponent<HeartManager>();
			EngineLoop.Frame();
			EnergyManager.SetCurrEnergy(2);

			UICamera.Click(rows[1].gameObject);
			EventManager.Broadcast("FacebookMgrAccept", null);
			EngineLoop.Run(3);
			// Accepting Cat's ask leaves energy at 2.
			Assert.Equal(2, EnergyManager.GetCurrEnergy());

			UICamera.Click(rows[0].gameObject);
			EventManager.Broadcast("FacebookMgrAccept", null);
			EngineLoop.Run(3);
			// Bob's gift raises the energy from 2 to 10.
			Assert.Equal(10, EnergyManager.GetCurrEnergy());
		}

		[Fact]
		public void ChapterShowsTheFriendsWhoGaveItsKeysAndUnlocksOnTheThird()
		{
			// Index 1 pairs with the keys saved under "Chapter_02".
			MainMenuSystem.m_currLookChapter = 1;
			ArrayList keys = new ArrayList { "2001", "2002" };
			SaveSlot.instance.SaveData(SaveSlot.savetype.UNLOCK_CHAPTER_FBIDs, keys, "Chapter_02");
			heard = UIKit.Log(null, "SetFriendHead01", "SetFriendHead02", "SetFriendHead03", "UnlockChapterFromPostProcessing");

			new GameObject("Chapter", typeof(ChapterUnlockManager));
			EngineLoop.Frame();
			// Two keys show two friend heads and no unlock.
			Assert.Equal(new[] { "SetFriendHead01:True:2001", "SetFriendHead02:True:2002" }, heard);

			heard.Clear();
			keys.Add("2003");
			SaveSlot.instance.SaveData(SaveSlot.savetype.UNLOCK_CHAPTER_FBIDs, keys, "Chapter_02");
			new GameObject("Chapter", typeof(ChapterUnlockManager));
			EngineLoop.Frame();
			// The third key shows nothing more for 2003 but fires UnlockChapterFromPostProcessing.
			Assert.Equal(new[] { "SetFriendHead01:True:2001", "SetFriendHead02:True:2002", "UnlockChapterFromPostProcessing:True:" }, heard);
		}

		[Fact]
		public void LoginFromTheGameFailsWhileCancelledAndThenFetchesFriends()
		{
			heard = UIKit.Log(null, "FacebookLogin_dialog", "GetFbDataFinish");
			Boot.CreateBootScene();
			new GameObject("FBLogin", typeof(FBLogin));
			Assert.True(Boot.RunToMainMenu());
			Assert.Equal(FBState.LOGIN, FBMgr.instance.GetCurrState());

			// Nobody signs in: the sign-in comes back cancelled and the error is shown.
			EventManager.Broadcast("LoginToFB", null);
			EngineLoop.Run(3);
			Assert.Equal(new[] { "FacebookLogin_dialog:True:" + ConversationTextManager.GetText("FacebookError") }, heard);
			Assert.Equal(FBState.LOGIN, FBMgr.instance.GetCurrState());

			// Once signed in, the connection fetches the friends and the session logs in again
			// with the Facebook id, ending in the account's slot.
			FB.StandInLogIn("1001", "Ann", ("2001", "Bob"));
			EventManager.Broadcast("LoginToFB", null);
			Assert.True(EngineLoop.RunUntil(() => FBMgr.instance.GetCurrState() == FBState.PLAYING, 600));
			EngineLoop.Run(5);
			Assert.Equal("Bob", FBMgr.instance.GetFriendName("2001"));
			// Each event is heard once: the earlier error dialog, then the finished friend fetch.
			Assert.Equal(new[] { "FacebookLogin_dialog", "GetFbDataFinish" }, heard.ConvertAll(h => h.Split(':')[0]).ToArray());
			Assert.Equal(ServerSessionMgr.ServerSessionState.PLAYING, ServerSessionMgr.GetCurrState());
			// After the Facebook login, the current save slot is the account's slot.
			Assert.Equal(ServerSessionMgr.m_sAccount, SaveSlot.instance.GetCurrSlot());
		}
	}
}
