using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class ServerPostTests : GameTest
	{
		[Fact]
		public void TheCurrentPostComesWithTheVersionCheckAndItsOkPaysItsGiftOnce()
		{
			List<string> panelAsked = UIKit.Listen("ServerPostPanel");
			List<string> title = UIKit.Listen("SetServerPostTitle");
			List<string> content = UIKit.Listen("SetServerPostContent");
			List<string> mail = UIKit.Listen("SetMailNum");

			MenuScene.BootToMainMenu();
			Assert.Single(panelAsked);
			Assert.False(CountDownManager.isShowVersionUpdate);

			// The scene's spawner puts up the post panel on that event.
			Make<ServerPostPanel>("ServerPostPanel");
			EngineLoop.Frame();
			Assert.Equal(new[] { "True:Welcome!" }, title);
			Assert.Equal(new[] { "True:Here are some coins to start with." }, content);

			// Its OK button: the post is done with, and the gift of its check pays its coins and hint.
			int mailSet = mail.Count;
			Telmeno.EventManager.Broadcast("ServerPostOK", null);
			EngineLoop.Run(3);
			Assert.Null(ServerPostPanel.postInfo);
			Assert.Equal(mailSet + 1, mail.Count);
			Assert.Equal("500", MoneyMgr.Get());
			Assert.Equal(1, SaveSlot.instance.GetData(SaveSlot.savetype.HINT_COUNT));

			// The gift panel has the same post; its OK checks again, and the gift is not paid twice.
			List<string> giftTitle = UIKit.Listen("SetCompensateTitle");
			List<string> giftContent = UIKit.Listen("SetCompensateContent");
			Make<ServerPostGiftPanel>("ServerPostGiftPanel");
			EngineLoop.Frame();
			Assert.Equal(new[] { "True:Welcome!" }, giftTitle);
			Assert.Equal(new[] { "True:Here are some coins to start with." }, giftContent);
			Telmeno.EventManager.Broadcast("ServerPostGiftOK", null);
			EngineLoop.Run(3);
			Assert.Equal(mailSet + 2, mail.Count);
			Assert.Equal("500", MoneyMgr.Get());
			Assert.Equal(1, SaveSlot.instance.GetData(SaveSlot.savetype.HINT_COUNT));
		}

		[Fact]
		public void TheServersAnnouncementShowsInTheMainMenu()
		{
			List<string> asked = UIKit.Listen("ServerAnnouncementPanel");
			List<string> title = UIKit.Listen("SetCompensateTitle");
			List<string> content = UIKit.Listen("SetCompensateContent");

			MenuScene.BootToMainMenu();
			// The title screen asks for the announcement panel a fifth of a second later.
			MenuScene.Menu();
			EngineLoop.Run(10);
			Assert.Single(asked);

			// The scene's spawner puts up the announcement panel on that event.
			Make<ServerAnnouncementPanel>("ServerAnnouncementPanel");
			EngineLoop.Frame();
			Assert.Equal(new[] { "True:News" }, title);
			Assert.Equal(new[] { "True:New extra stages come every week." }, content);
		}
	}
}
