/*
 * Plays the level's rules end to end. Each test builds a scene by hand and runs it frame by frame
 * through EngineLoop. Touches go in through Finger, and pickups, doors, switches and goals are
 * reached through OnTriggerEnter messages. The tests then check the player's velocity, the HUD
 * texts, DORTARENGame.currState and which objects have been destroyed. MakeLevel must come first,
 * since it fills the game, player and camera fields that the helpers read. Most tests then call
 * ReadyGo, because input before the Ready Go is over moves nothing.
 */
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class ActionModeTests : GameTest
	{
		/// <summary>
		/// Filled by MakeLevel and read by the helpers below, so no helper works before MakeLevel
		/// has run.
		/// </summary>
		DORTARENGame m_game;
		DORTARENPlayer m_player;
		DORTARENCamera m_camera;

		/// <summary>
		/// Each HUD label is an object of its own with a GUIText, which the tests read back through
		/// guiText.text.
		/// </summary>
		static GameObject Text(string name)
		{
			GameObject go = new GameObject(name);
			go.AddComponent<GUIText>();
			return go;
		}

		static GameObject Texture(string name)
		{
			GameObject go = new GameObject(name);
			go.AddComponent<GUITexture>();
			return go;
		}

		static GameObject WithAudio(string name)
		{
			GameObject go = new GameObject(name);
			go.AddComponent<AudioSource>();
			return go;
		}

		/// <summary>
		/// The level's scene: the ground, the game with its HUD, the player tagged Player with its
		/// clips and counters, and the camera following it.
		/// </summary>
		void MakeLevel(int lives = 3, float playTime = 120f)
		{
			// Demo1 is also the name the death test expects Application.loadedLevelName to hold
			// after the reload.
			Application.LoadLevel("Demo1");
			EngineLoop.Frame();
			GameObject ground = new GameObject("Ground");
			ground.layer = LayerMask.NameToLayer("Ground");
			// The box is 1 high, so its top face lies at y 0 (-0.5 + 1/2): a player at y 0 stands
			// on it, one at y 2 is above it, and one at y -5 is below it.
			ground.transform.position = new Vector3(0f, -0.5f, 0f);
			ground.AddComponent<BoxCollider>().size = new Vector3(100f, 1f, 100f);
			m_game = Make<DORTARENGame>("Game", g =>
			{
				g.tag = "DORTARENGame";
				g.gameObject.AddComponent<AudioSource>();
				g.playTime = playTime;
				g.bgmObj = WithAudio("BGM");
				g.pauseButton = new GameObject("PauseButton");
				g.m_timeUpTexture = Texture("TimeUp");
				g.m_deadZoomTexture = Texture("DeadZoom");
				g.m_fadeoutBlackTexture = Texture("FadeOut");
				g.uiTimerObj = Text("Timer");
				g.uiTimerObjBack = Text("TimerBack");
			});
			m_player = Make<DORTARENPlayer>("Player", p =>
			{
				p.tag = "Player";
				// This collider is what every trigger test sends to OnTriggerEnter, and this
				// Rigidbody's velocity is what AssertVelocity reads.
				p.gameObject.AddComponent<BoxCollider>();
				p.gameObject.AddComponent<Rigidbody>();
				UIKit.Clips(p, p.gameObject.AddComponent<Animation>());
				p.runSpeed = 5f;
				p.m_numLife = lives;
				p.textNuts = Text("Nuts");
				p.textNutsBack = Text("NutsBack");
				p.textScrew = Text("Screw");
				p.textScrewBack = Text("ScrewBack");
				p.textLife = Text("Life");
				p.textLifeBack = Text("LifeBack");
			});
			m_camera = Make<DORTARENCamera>("Camera", c =>
			{
				c.tag = "MainCamera";
				c.gameObject.AddComponent<Camera>();
				c.followTarget = m_player.transform;
				// The camera starts 150 away; the death test expects it at m_deadZoomDis, 100,
				// once the last life is gone.
				c.distance = 150f;
				c.m_deadZoomDis = 100f;
			});
			EngineLoop.Frame();
		}

		/// <summary>Runs the Ready and Go of the level's start.</summary>
		void ReadyGo()
		{
			// Waits at most 60 frames for PLAYING and fails the test if the Ready Go runs longer,
			// then runs two more frames.
			Assert.True(EngineLoop.RunUntil(() => DORTARENGame.currState == DORTARENGame.GameState.PLAYING, 60));
			EngineLoop.Run(2);
		}

		static void Swipe(float dx, float dy)
		{
			// All three phases start from (400, 300) and go out with no frame run between them.
			Finger(TouchPhase.Began, new Vector2(400f, 300f));
			Finger(TouchPhase.Moved, new Vector2(400f + dx, 300f + dy));
			Finger(TouchPhase.Ended, new Vector2(400f + dx, 300f + dy));
		}

		void AssertVelocity(Vector3 expected)
		{
			Vector3 v = m_player.rigidbody.velocity;
			Assert.True((v - expected).magnitude < 1e-3f, "velocity " + v + ", expected " + expected);
		}

		[Fact]
		public void SwipesSteerThePlayerOnceTheReadyGoIsOver()
		{
			MakeLevel();
			// The Ready Go is not over yet, so the swipe leaves her still.
			Swipe(80f, 0f);
			AssertVelocity(Vector3.zero);

			ReadyGo();
			Swipe(80f, 0f);
			EngineLoop.Run(5);
			// A swipe of 80 pixels to the right gives runSpeed, 5, along +x, and she turns to face
			// that way.
			AssertVelocity(new Vector3(5f, 0f, 0f));
			Assert.True(Vector3.Angle(m_player.transform.forward, Vector3.right) < 1f);

			// The upward part, 90, outweighs the sideways 10, and the test expects the velocity to
			// lie wholly along +z.
			Swipe(10f, 90f);
			EngineLoop.Run(5);
			AssertVelocity(new Vector3(0f, 0f, 5f));
			Assert.True(Vector3.Angle(m_player.transform.forward, Vector3.forward) < 1f);

			// A finger held still stops the player.
			Finger(TouchPhase.Began, new Vector2(400f, 300f));
			EngineLoop.Run(10);
			AssertVelocity(Vector3.zero);
		}

		[Fact]
		public void TapJumpsAndASwipeInTheAirDashesOncePerJump()
		{
			MakeLevel();
			ReadyGo();
			Finger(TouchPhase.Began, new Vector2(400f, 300f));
			Finger(TouchPhase.Ended, new Vector2(400f, 300f));
			// A tap, with no movement between Began and Ended, gives an upward velocity of 4.
			AssertVelocity(new Vector3(0f, 4f, 0f));
			// The jump's rise, which the body's velocity would make, takes her off the ground.
			m_player.transform.position = new Vector3(0f, 2f, 0f);

			// In the air a swipe dashes that way at dash speed, then she steers at run speed.
			Swipe(80f, 0f);
			AssertVelocity(new Vector3(2f, 0f, 0f));
			EngineLoop.Run(20);
			AssertVelocity(new Vector3(5f, 0f, 0f));

			// The dash is spent until she lands: another swipe only turns her.
			Swipe(0f, 80f);
			AssertVelocity(new Vector3(0f, 0f, 5f));

			// Landed, she has it again for the next jump.
			m_player.transform.position = Vector3.zero;
			// Ten frames at y 0, on the ground's top face, give her time to land before the next
			// tap.
			EngineLoop.Run(10);
			Finger(TouchPhase.Began, new Vector2(400f, 300f));
			Finger(TouchPhase.Ended, new Vector2(400f, 300f));
			m_player.transform.position = new Vector3(0f, 2f, 0f);
			Swipe(-80f, 0f);
			// A velocity of -2 along x shows the dash is back for this jump.
			AssertVelocity(new Vector3(-2f, 0f, 0f));
		}

		[Fact]
		public void FallingOffCostsALifeAndRespawnsAtTheCheckPointUntilTheLastReloadsTheLevel()
		{
			// Two lives: the first fall leaves one life and a respawn, and the second ends the
			// game.
			MakeLevel(lives: 2);
			DORTARENCheckPoint checkPoint = Make<DORTARENCheckPoint>("CheckPoint", c =>
			{
				c.transform.position = new Vector3(30f, 0f, 0f);
				c.childMesh = new Transform[0];
			});
			ReadyGo();
			// Reaching the check point sets the place she comes back to, at x 30.
			checkPoint.SendMessage("OnTriggerEnter", m_player.collider);

			m_player.transform.position = new Vector3(5f, -5f, 0f);
			EngineLoop.Frame();
			// One frame below the ground is enough to lose a life, taking the count from 2 to 1.
			Assert.Equal("1", m_player.textLife.guiText.text);
			EngineLoop.Run(20);
			Assert.Equal(new Vector3(30f, 0f, 0f), m_player.transform.position);
			Assert.Equal(DORTARENGame.GameState.PLAYING, DORTARENGame.currState);
			// The camera has followed her to positive x.
			Assert.True(m_camera.transform.position.x > 0f);

			m_player.transform.position = new Vector3(30f, -5f, 0f);
			EngineLoop.Frame();
			Assert.Equal("0", m_player.textLife.guiText.text);
			// Losing the last life switches to PLAYER_DEAD at once and shows the dead zoom
			// texture.
			Assert.Equal(DORTARENGame.GameState.PLAYER_DEAD, DORTARENGame.currState);
			Assert.True(m_game.m_deadZoomTexture.guiTexture.enabled);
			EngineLoop.Run(20);
			Assert.Equal(100f, m_camera.distance);

			// Unity's null check is true once an object is destroyed, so m_game reading null marks
			// the level reload. The time scale is back to 1 after it.
			Assert.True(EngineLoop.RunUntil(() => m_game == null, 200));
			Assert.Equal("Demo1", Application.loadedLevelName);
			Assert.Equal(1f, Time.timeScale);
		}

		[Fact]
		public void TimeRunningOutFreezesTheGameThenReloadsTheLevel()
		{
			// A 2 second limit lets the time run out within the 90 frames waited below.
			MakeLevel(playTime: 2f);
			ReadyGo();
			Swipe(80f, 0f);
			EngineLoop.Run(3);
			// Over these three frames the HUD timer counts down from 2 to 1.7, written with one
			// decimal.
			Assert.Equal("1.7", m_game.uiTimerObj.guiText.text);

			Assert.True(EngineLoop.RunUntil(() => DORTARENGame.currState == DORTARENGame.GameState.TIME_UP, 90));
			// Time up stops time with a time scale of 0 and shows the timer at 0.0.
			Assert.Equal(0f, Time.timeScale);
			Assert.Equal("0.0", m_game.uiTimerObj.guiText.text);
			Assert.True(m_game.m_timeUpTexture.guiTexture.enabled);
			Swipe(0f, 80f);
			// The swipe is ignored: she keeps the 5 along +x from the swipe made before time ran
			// out.
			AssertVelocity(new Vector3(5f, 0f, 0f));

			Assert.True(EngineLoop.RunUntil(() => m_game == null, 300));
			Assert.Equal(1f, Time.timeScale);
		}

		DORTARENPickup MakePickup(string name, DORTARENPickup.PickupType type)
		{
			return Make<DORTARENPickup>(name, k =>
			{
				k.m_pickupType = type;
				k.m_Attach = type == DORTARENPickup.PickupType.KEY;
				k.m_yPos = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
				k.gameObject.AddComponent<BoxCollider>().isTrigger = true;
				k.gameObject.AddComponent<Animation>();
			});
		}

		[Fact]
		public void KeysCarriedToTheDoorOpenItOnceEnoughHaveBeenBrought()
		{
			MakeLevel();
			GameObject mesh = new GameObject("DoorMesh");
			mesh.AddComponent<BoxCollider>();
			DORTARENDoor door = Make<DORTARENDoor>("Door", d =>
			{
				// Two keys open this door, so the first key alone must leave it shut.
				d.m_KeyNeeded = 2;
				d.m_doorMesh = mesh;
				d.gameObject.AddComponent<BoxCollider>().isTrigger = true;
			});
			DORTARENPickup first = MakePickup("Key1", DORTARENPickup.PickupType.KEY);
			DORTARENPickup second = MakePickup("Key2", DORTARENPickup.PickupType.KEY);
			EngineLoop.Run(2);

			first.SendMessage("OnTriggerEnter", m_player.collider);
			EngineLoop.Frame();
			Assert.Equal(1, m_player.GetKeyCount());
			door.SendMessage("OnTriggerEnter", m_player.collider);
			EngineLoop.Run(2);
			// At the door the key is given up and destroyed and the count drops to 0. With only 1
			// of 2 keys brought, the mesh still blocks the way.
			Assert.True(first == null);
			Assert.Equal(0, m_player.GetKeyCount());
			Assert.True(mesh.collider.enabled);

			second.SendMessage("OnTriggerEnter", m_player.collider);
			EngineLoop.Frame();
			door.SendMessage("OnTriggerEnter", m_player.collider);
			// The second key makes 2 of 2, and the mesh's collider is off within the same
			// OnTriggerEnter, before any frame runs.
			Assert.False(mesh.collider.enabled);
			EngineLoop.Run(20);
			Assert.True(second == null);
			// After 20 frames both the key and the door mesh are destroyed.
			Assert.True(mesh == null);
		}

		[Fact]
		public void SwitchRevealsItsObjectsOneByOneAndATouchSwitchToggles()
		{
			MakeLevel();
			GameObject[] bridge = new GameObject[3];
			for (int i = 0; i < bridge.Length; i++)
			{
				bridge[i] = new GameObject("Bridge" + i);
				new GameObject("Plank").transform.parent = bridge[i].transform;
			}
			DORTARENSwitch lever = Make<DORTARENSwitch>("Lever", s =>
			{
				s.m_objList = bridge;
				s.m_offList = new GameObject[0];
				s.m_createDelay = 0.2f;
			});
			GameObject on = new GameObject("LightOn"), off = new GameObject("LightOff");
			DORTARENSwitch button = Make<DORTARENSwitch>("Button", s =>
			{
				s.transform.position = new Vector3(0f, 0f, 30f);
				s.gameObject.AddComponent<Animation>();
				s.m_touchSwitch = true;
				s.m_ableTurnOff = true;
				s.m_objList = new[] { on };
				s.m_offList = new[] { off };
			});
			EngineLoop.Run(2);
			// Everything in the lists starts hidden, children included.
			Assert.False(bridge[0].activeSelf);
			Assert.False(bridge[0].transform.GetChild(0).gameObject.activeSelf);
			Assert.False(on.activeSelf);

			lever.SendMessage("OnTriggerEnter", m_player.collider);
			EngineLoop.Run(2);
			// Once triggered, the lever shows the first object and its child within 2 frames, then
			// one more object every 6 frames.
			Assert.True(bridge[0].activeSelf && bridge[0].transform.GetChild(0).gameObject.activeSelf);
			Assert.False(bridge[1].activeSelf);
			EngineLoop.Run(6);
			Assert.True(bridge[1].activeSelf);
			Assert.False(bridge[2].activeSelf);
			EngineLoop.Run(6);
			Assert.True(bridge[2].activeSelf);

			// A finger on the button turns it on, and stays on while the finger is held.
			Vector3 at = m_camera.camera.WorldToScreenPoint(button.transform.position);
			// The touch lands on the button's screen point, as seen through the level's camera.
			Finger(TouchPhase.Began, at);
			EngineLoop.Run(5);
			Assert.True(on.activeSelf);
			Assert.False(off.activeSelf);
			Finger(TouchPhase.Ended, at);

			// With m_ableTurnOff set, a second touch turns the button off: the off list shows and
			// the on list hides.
			Finger(TouchPhase.Began, at);
			EngineLoop.Run(5);
			Assert.False(on.activeSelf);
			Assert.True(off.activeSelf);
		}

		[Fact]
		public void ReachingTheGoalShowsTheCollectedNutsAndScrewOnTheResultBoard()
		{
			MakeLevel();
			ResultBoard board = Make<ResultBoard>("ResultBoard", b =>
			{
				b.m_fadeList = new GameObject[0];
				b.m_hideList = new GameObject[0];
				b.scoreNut = Text("ScoreNut");
				b.scoreNutBack = Text("ScoreNutBack");
				b.scoreScrew = Text("ScoreScrew");
				b.scoreScrewBack = Text("ScoreScrewBack");
				b.scoreTime = Text("ScoreTime");
				b.scoreTimeBack = Text("ScoreTimeBack");
				b.scoreLife = Text("ScoreLife");
				b.scoreLifeBack = Text("ScoreLifeBack");
				b.scoreTotal = Text("ScoreTotal");
				b.scoreTotalBack = Text("ScoreTotalBack");
				b.scoreRank = new[] { 2000, 1000 };
				b.resultRank = new GameObject("Rank");
				b.UINext = new GameObject("Next");
				b.UIRetry = new GameObject("Retry");
				b.m_resultSound = WithAudio("ResultSound");
			});
			m_game.UI_ResultBoard = board.gameObject;
			DORTARENPickup nut = MakePickup("Nut", DORTARENPickup.PickupType.NUT);
			DORTARENPickup screw = MakePickup("Screw", DORTARENPickup.PickupType.SCREW);
			DORTARENGoal goal = Make<DORTARENGoal>("Goal", g =>
			{
				g.m_eventID = "AskName";
				g.m_onlyObjectEvent = true;
				g.gameObject.AddComponent<BoxCollider>().isTrigger = true;
				g.goalAnimArray = new DORTARENGoal.GoalAnimInfo[0];
				g.animTarget = g.gameObject;
			});
			ReadyGo();

			nut.SendMessage("OnTriggerEnter", m_player.collider);
			screw.SendMessage("OnTriggerEnter", m_player.collider);
			Assert.Equal("1", m_player.textNuts.guiText.text);
			// The screw counter shows the count out of 3.
			Assert.Equal("1/3", m_player.textScrew.guiText.text);
			EngineLoop.Run(30);
			Assert.True(nut == null && screw == null);

			goal.SendMessage("OnTriggerEnter", m_player.collider);
			// The goal switches to RESULT at once, and from then on swipes no longer move her.
			Assert.Equal(DORTARENGame.GameState.RESULT, DORTARENGame.currState);
			Swipe(80f, 0f);
			AssertVelocity(Vector3.zero);

			// After the delay the board shows the lines, counts the total up and brings Next back.
			Assert.True(EngineLoop.RunUntil(() => board.UINext.transform.position == Vector3.zero, 400));
			// Each line is the count times its points: a nut gives 20, a screw 80 and each of the
			// 3 lives left 100; the time line ends in x 10.
			Assert.Equal("1 x 20", board.scoreNut.guiText.text);
			Assert.Equal("1 x 80", board.scoreScrew.guiText.text);
			Assert.Equal("3 x 100", board.scoreLife.guiText.text);
			Assert.EndsWith(" x 10", board.scoreTime.guiText.text);
		}
	}
}
