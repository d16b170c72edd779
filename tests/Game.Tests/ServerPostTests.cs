using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class ServerPostTests : GameTest
	{
		/// <summary>The paramString of every broadcast of the event, heard through level loads.</summary>
		internal static List<string> Heard(string eventID)
		{
			List<string> heard = new List<string>();
			GameObject ear = new GameObject("Hears " + eventID);
			Object.DontDestroyOnLoad(ear);
			Telmeno.EventManager.AddEventListener(ear, eventID, (e, o, b, s, ex) => { heard.Add(s); return true; });
			return heard;
		}

		[Fact]
		public void TheCurrentPostComesWithTheVersionCheckAndItsOkChecksForGifts()
		{
			List<string> panelAsked = Heard("ServerPostPanel");
			List<string> title = Heard("SetServerPostTitle");
			List<string> content = Heard("SetServerPostContent");
			List<string> mail = Heard("SetMailNum");

			Boot.CreateBootScene();
			Assert.True(Boot.RunToMainMenu());
			EngineLoop.Run(10);
			Assert.Equal(ServerSessionMgr.ServerSessionState.PLAYING, ServerSessionMgr.GetCurrState());
			Assert.Single(panelAsked);
			Assert.False(CountDownManager.isShowVersionUpdate);

			// The scene's spawner puts up the post panel on that event.
			Make<ServerPostPanel>("ServerPostPanel");
			EngineLoop.Frame();
			Assert.Equal(new[] { "Welcome!" }, title);
			Assert.Equal(new[] { "Here are some coins to start with." }, content);

			// Its OK button: the post is done with, and the gifts of its check are asked for.
			int mailSet = mail.Count;
			Telmeno.EventManager.Broadcast("ServerPostOK", null);
			EngineLoop.Run(3);
			Assert.Null(ServerPostPanel.postInfo);
			Assert.Equal(mailSet + 1, mail.Count);
		}
	}
}
