using System.Reflection;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class ActionModeTests : GameTest
	{
		DORTARENGame m_game;
		DORTARENPlayer m_player;
		DORTARENCamera m_camera;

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

		static AnimationClip Clip(string name)
		{
			AnimationClip clip = new AnimationClip();
			clip.name = name;
			return clip;
		}

		/// <summary>
		/// The level's scene: the game with its HUD, the player tagged Player with its clips and
		/// counters, and the camera following it.
		/// </summary>
		void MakeLevel(int lives = 3, float playTime = 120f)
		{
			Application.LoadLevel("Demo1");
			EngineLoop.Frame();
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
				p.gameObject.AddComponent<BoxCollider>();
				p.gameObject.AddComponent<Rigidbody>();
				Animation anim = p.gameObject.AddComponent<Animation>();
				foreach (FieldInfo f in typeof(DORTARENPlayer).GetFields())
					if (f.FieldType == typeof(AnimationClip))
					{
						AnimationClip clip = Clip(f.Name);
						f.SetValue(p, clip);
						anim.AddClip(clip, clip.name);
					}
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
				c.distance = 150f;
				c.m_deadZoomDis = 100f;
			});
		}

		/// <summary>Runs the Ready and Go of the level's start.</summary>
		void ReadyGo()
		{
			Assert.True(EngineLoop.RunUntil(() => DORTARENGame.currState == DORTARENGame.GameState.PLAYING, 60));
			EngineLoop.Run(2);
		}

		/// <summary>A finger at a screen point; the touch input reads it, the player a frame later.</summary>
		static void Finger(TouchPhase phase, float x, float y)
		{
			Input.SetTouches(new Touch { fingerId = 0, phase = phase, position = new Vector2(x, y) });
			EngineLoop.Run(2);
		}

		static void Swipe(float dx, float dy)
		{
			Finger(TouchPhase.Began, 400f, 300f);
			Finger(TouchPhase.Moved, 400f + dx, 300f + dy);
			Finger(TouchPhase.Ended, 400f + dx, 300f + dy);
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
			EngineLoop.Frame();
			Swipe(80f, 0f);
			AssertVelocity(Vector3.zero);

			ReadyGo();
			Swipe(80f, 0f);
			EngineLoop.Run(5);
			AssertVelocity(new Vector3(5f, 0f, 0f));
			Assert.True(Vector3.Angle(m_player.transform.forward, Vector3.right) < 1f);

			Swipe(10f, 90f);
			EngineLoop.Run(5);
			AssertVelocity(new Vector3(0f, 0f, 5f));
			Assert.True(Vector3.Angle(m_player.transform.forward, Vector3.forward) < 1f);

			// A finger held still stops the player.
			Finger(TouchPhase.Began, 400f, 300f);
			EngineLoop.Run(10);
			AssertVelocity(Vector3.zero);
		}
	}
}
