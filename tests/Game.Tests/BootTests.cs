/*
 * Boots the boot scene through to the main menu, then checks the save, the server session state,
 * the stage type and that init finished.
 */
using Xunit;

namespace Game.Tests
{
	public class BootTests : GameTest
	{
		[Fact]
		public void StartBootsThroughLoginToTheMainMenu()
		{
			Boot.CreateBootScene();

			Assert.True(Boot.RunToMainMenu());
			Assert.True(SaveSlot.instance.IsInit());
			Assert.Equal(ServerSessionMgr.ServerSessionState.PLAYING, ServerSessionMgr.GetCurrState());
			Assert.Equal(StageType.STAGE_INIT, StageManager.instance.getNowStageType());
			Assert.True(InitStage.IsAllFinished());
		}
	}
}
