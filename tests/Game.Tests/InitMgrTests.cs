/*
 * Checks that InitMgr moves through its start-up states one frame at a time: the save slot first,
 * then the server session manager, then Facebook once the session has got past its own start.
 */
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class InitMgrTests : GameTest
	{
		[Fact]
		public void StepsThroughItsStagesOneFrameAtATime()
		{
			new GameObject("Http").AddComponent<HttpHandler>();
			InitMgr init = new GameObject("Init").AddComponent<InitMgr>();

			Assert.Equal(InitMgr.InitSystemType.INIT_START, init.GetCurrState());
			EngineLoop.Frame();
			Assert.Equal(InitMgr.InitSystemType.INIT_SAVE_SLOT, init.GetCurrState());

			// RunUntil is asserted true, so the state must be reached within 10 frames, and by
			// then the save slot reports itself initialised.
			Assert.True(EngineLoop.RunUntil(() => init.GetCurrState() == InitMgr.InitSystemType.INIT_SERVER_MGR, 10));
			Assert.True(SaveSlot.instance.IsInit());
			EngineLoop.Frame();
			Assert.Equal(ServerSessionMgr.ServerSessionState.WAIT_INIT, ServerSessionMgr.GetNextState());

			// A session already past INIT_FINISH, stopped at a too-old version, lets start-up go on.
			ServerSessionMgr.SetCurrtState(ServerSessionMgr.ServerSessionState.VERSION_ERROR);
			// Up to 5 frames for InitMgr to see the VERSION_ERROR session and move on to INIT_FB.
			Assert.True(EngineLoop.RunUntil(() => init.GetCurrState() == InitMgr.InitSystemType.INIT_FB, 5));
		}
	}
}
