using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using UnityEngine;
using Xunit;
using State = ServerSessionMgr.ServerSessionState;

namespace Game.Tests
{
	/// <summary>The game server stand-in, run in this process on a free port of 127.0.0.1.</summary>
	internal sealed class LocalGameServer : IDisposable
	{
		public readonly int Port;
		private HttpListener listener;
		private Thread thread;

		public LocalGameServer()
		{
			Port = GameTest.FreePort();
			Start();

			// Pre-download takes the address from the DemoServer entry of the server list.
			UtilityConfig.DEMO_SERVER_PATH = "http://127.0.0.1:" + Port + "/index.php";
		}

		private void Start()
		{
			HttpListener started = GameServer.Program.Listen(Port, "json");
			GameServer.Server server = new GameServer.Server("json");
			listener = started;
			thread = new Thread(() => GameServer.Program.Serve(started, server)) { IsBackground = true };
			thread.Start();
		}

		/// <summary>The server goes down and comes back: every session it held is gone.</summary>
		public void Restart()
		{
			Stop();
			Start();
		}

		private void Stop()
		{
			listener.Stop();
			listener.Close();
			thread.Join();
		}

		public void Dispose()
		{
			Stop();
		}
	}

	public class ServerSessionTests : GameTest
	{
		/// <summary>
		/// The managers the boot scene holds on StageEntry for the session, without StageEntry
		/// itself, whose pre-download would take the server's address from the shipped server list.
		/// </summary>
		internal static void BootSession(bool useEmulator)
		{
			GameObject entry = new GameObject("StageEntry");
			entry.SetActive(false);
			entry.AddComponent<HttpHandler>().useEmulator = useEmulator;
			entry.AddComponent<InitMgr>();
			// Facebook's state moves before the session reads it: the session's friend-level step
			// ends only once Facebook has left GET_FRIEND_PICTURE in the same frame.
			entry.AddComponent<FacebookConnect>();
			entry.AddComponent<ServerSessionUpdate>();
			entry.AddComponent<DatabaseManager>();
			entry.SetActive(true);
			// As StageEntry keeps its object through level loads.
			UnityEngine.Object.DontDestroyOnLoad(entry);
		}

		static bool RunTo(State state, int maxFrames = 600)
		{
			return EngineLoop.RunUntil(() => ServerSessionMgr.GetCurrState() == state, maxFrames);
		}

		/// <summary>Runs frames until the state is reached, noting each state the session passes.</summary>
		static List<State> Trace(State state)
		{
			List<State> seen = new List<State>();
			EngineLoop.RunUntil(() =>
			{
				State now = ServerSessionMgr.GetCurrState();
				if (seen.Count == 0 || seen[^1] != now)
					seen.Add(now);
				return now == state;
			}, 600);
			return seen;
		}

		[Fact]
		public void NewPlayerLogsInThroughTheEmulatorThenGetsPlayerInfoAndAllLevels()
		{
			BootSession(useEmulator: true);

			List<State> seen = Trace(State.PLAYING);
			Assert.Equal(new[] { State.IDEL, State.WAIT_INIT, State.CHECK_SERVER, State.INIT_SERVER, State.INIT, State.INIT_FINISH,
				State.LOGIN, State.CHECK_VERSION, State.GET_PLAYER_INFO, State.GET_ALL_LEVEL_DATA, State.PLAYING }, seen);
			string account = ServerSessionMgr.m_sAccount;
			Assert.NotEqual("-1", account);
			// The offline slot's data moves to the account the server made.
			Assert.Equal(account, SaveSlot.instance.GetCurrSlot());
			Assert.Equal("Init", ServerSessionMgr.m_sCurrentPlayLevel);
			Assert.Empty(ServerSessionMgr.AllLevelData);

			// A stage result goes to the server; after an error the session logs in again to the
			// same account and gets the level back with its EXP.
			Application.LoadLevel("Stage01-01");
			EngineLoop.Frame();
			Telmeno.EventManager.Broadcast("SetResultScoreToServer", null, true, string.Empty, new object[] { 1200, 3, 40, 1 });
			EngineLoop.Run(3);
			ServerSessionMgr.SetErrorState();
			Assert.True(RunTo(State.WAIT_INIT));
			Assert.True(RunTo(State.PLAYING));
			Assert.Equal(account, ServerSessionMgr.m_sAccount);
			Assert.Equal(40, ServerSessionMgr.m_iExp);
			Assert.Equal("Stage01-01", ServerSessionMgr.m_sCurrentPlayLevel);
			IDictionary<string, object> level = (IDictionary<string, object>)ServerSessionMgr.AllLevelData["Stage01-01"];
			Assert.Equal(1200, Convert.ToInt32(level["score"]));
			Assert.Equal(3, Convert.ToInt32(level["star"]));
		}

		[Fact]
		public void LogsInOverHttpToTheGameServerWithTheKeyExchange()
		{
			using (LocalGameServer server = new LocalGameServer())
			{
				BootSession(useEmulator: false);

				Assert.True(RunTo(State.PLAYING));
				Assert.Equal("http://127.0.0.1:" + server.Port + "/index.php", HttpHandler.instance.URL);
				string account = ServerSessionMgr.m_sAccount;
				Assert.NotEqual("-1", account);
				Assert.Equal(account, SaveSlot.instance.GetCurrSlot());
				Assert.Equal("Init", ServerSessionMgr.m_sCurrentPlayLevel);
			}
		}

		[Fact]
		public void AnErrorReplyPutsTheSessionInErrorAndItLogsInAgain()
		{
			using (LocalGameServer server = new LocalGameServer())
			{
				BootSession(useEmulator: false);
				Assert.True(RunTo(State.PLAYING));
				string account = ServerSessionMgr.m_sAccount;

				// The server restarts and no longer knows the session: the next request is answered
				// with an error code.
				server.Restart();
				Telmeno.EventManager.Broadcast("SetResultScoreToServer", null, true, string.Empty, new object[] { 500, 1, 10, 0 });
				Assert.True(RunTo(State.ERROR, 30));
				Assert.True(RunTo(State.WAIT_INIT, 5));
				Assert.True(RunTo(State.PLAYING));
				Assert.Equal(account, ServerSessionMgr.m_sAccount);
			}
		}

		[Fact]
		public void WithTheServerGoneARequestTakesTheIoErrorPath()
		{
			LocalGameServer server = new LocalGameServer();
			BootSession(useEmulator: false);
			Assert.True(RunTo(State.PLAYING));

			server.Dispose();
			Telmeno.EventManager.Broadcast("SetResultScoreToServer", null, true, string.Empty, new object[] { 500, 1, 10, 0 });
			Assert.True(RunTo(State.INIT_FAIL, 3));
		}
	}
}
