using System.Collections.Generic;
using Telmeno;
using UnityEngine;
using Xunit;
using FBState = FBMgr.FB_State;

namespace Game.Tests
{
	public class FacebookTests : GameTest
	{
		readonly List<string> heard = new List<string>();

		/// <summary>Nobody on Facebook, FBMgr as a new start has it, the session idle.</summary>
		static void Fresh()
		{
			FB.StandInReset();
			FBMgr.instance.SetCurrtState(FBState.IDLE);
			FBMgr.instance.SetNextState(FBState.IDLE);
			FBMgr.instance.isInited = false;
			FBMgr.instance.isInitFail = false;
			FBMgr.instance.m_sFbName = string.Empty;
			FBMgr.instance.ClearAllTempData();
			FBMgr.instance.dellist.Clear();
			FacebookConnect.bGetPic = false;
			GlobalValue.facebookLoginFlag = false;
			ServerSessionMgr.SetCurrtState(ServerSessionMgr.ServerSessionState.IDEL);
			ServerSessionMgr.SetNextState(ServerSessionMgr.ServerSessionState.IDEL);
			ServerSessionMgr.m_FriendLevelData = null;
			SaveSlot.instance.ClearSlotData();
			SaveSlot.instance.SetCurrSlot(SaveSlot.OffLineSlot);
		}

		void Listen(params string[] ids)
		{
			foreach (string id in ids)
			{
				string name = id;
				EventManager.AddEventListener(null, name, (e, o, b, s, p) => { heard.Add(name + ":" + s); return true; });
			}
		}

		[Fact]
		public void InitReachesInitedWithNobodyLoggedIn()
		{
			Fresh();
			Listen("GetFbDataFinish");
			Boot.CreateBootScene();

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
			Fresh();
			FB.StandInLogIn("1001", "Ann", ("2001", "Bob"), ("2002", "Cat"));
			Listen("GetFbDataFinish");
			Boot.CreateBootScene();

			Assert.True(EngineLoop.RunUntil(() => FBMgr.instance.GetCurrState() == FBState.PLAYING, 600));
			EngineLoop.Run(5);

			Assert.True(GlobalValue.facebookLoginFlag);
			Assert.Equal("Ann", FBMgr.instance.m_sFbName);
			Assert.Equal("Bob", FBMgr.instance.GetFriendName("2001"));
			Assert.Equal("Cat", FBMgr.instance.GetFriendName("2002"));
			Assert.Equal(new object[] { "2001", "2002", "1001" }, FBMgr.instance.AllFriendsID.ToArray());
			Assert.NotNull(FBMgr.instance.m_spicture);
			Assert.Single(heard, "GetFbDataFinish:");
		}
	}
}
