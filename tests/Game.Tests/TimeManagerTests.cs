/*
 * Runs a camera move on game time and a UI floater on real frame time, then pauses, unpauses and
 * speeds up game time to show which one each change reaches. Pauses are keyed: EventToPause holds
 * GamePause, the test holds DebugMenu directly, and game time moves again only when both are
 * released.
 */
using Telmeno;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// TimeManager's channels: the game's scaled time, which a pause stops, and the real frame time
	/// UI timers run on.
	/// </summary>
	public class TimeManagerTests : GameTest
	{
		[Fact]
		public void PauseStopsTheGameCameraMoveWhileUIFloatersRunOn()
		{
			Camera source = new GameObject("MainCamera").AddComponent<Camera>();
			Camera target = new GameObject("TargetCam").AddComponent<Camera>();
			target.transform.position = new Vector3(0f, 0f, 100f);
			EventToMoveCamera move = Make<EventToMoveCamera>("CameraMove", m =>
			{
				m.m_eventID = "MoveCamera";
				m.SourceCam = source;
				m.TargetCam = target;
				m.Duration = 10f;
				m.finishEvent = UIKit.Events();
			});
			Make<EventToPause>("PauseOnMenu", p => { p.m_eventID = "GamePause"; p.pauseFlag = "GamePause"; p.useParamBool = true; });
			FloatingUI floater = new GameObject("Floater").AddComponent<FloatingUI>();
			floater.Setup(null, null, Vector3.zero, new Vector3(10f, 0f, 0f), 10f, "FloatDone", null);

			EventManager.Broadcast("MoveCamera");
			// The camera covers 100 units over Duration 10. Thirty frames bring z near 10, so 30
			// frames are about one second, the same second that moves the floater 1 of its 10
			// units.
			EngineLoop.Run(30);
			float cameraZ = source.transform.position.z;
			float floaterX = floater.transform.position.x;
			Assert.InRange(cameraZ, 9f, 11f);

			EventManager.Broadcast("GamePause", null, true, string.Empty);
			TimeManager.Pause("DebugMenu");
			EngineLoop.Run(30);
			Assert.Equal(cameraZ, source.transform.position.z);
			// The floater keeps moving about 1 unit per 30 frames while the camera is frozen.
			Assert.InRange(floater.transform.position.x - floaterX, 0.9f, 1.1f);

			// One key let go: the other still holds the pause.
			EventManager.Broadcast("GamePause", null, false, string.Empty);
			EngineLoop.Run(30);
			Assert.Equal(cameraZ, source.transform.position.z);
			Assert.True(TimeManager.IsPausedBy("DebugMenu"));

			TimeManager.Unpause("DebugMenu");
			// A game scale of 2 doubles the camera's 30-frame step to about 20. The floater, on
			// real time, only adds its third unit.
			TimeManager.SetTimeScale("Game", 2f);
			EngineLoop.Run(30);
			Assert.InRange(source.transform.position.z - cameraZ, 19f, 21f);
			Assert.InRange(floater.transform.position.x - floaterX, 2.9f, 3.1f);
		}
	}
}
