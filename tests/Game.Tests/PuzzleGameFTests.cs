using System.Collections;
using Telmeno;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// Puzzle play on PuzzleGameF: an extra stage is built by ConstructStage from the shipped level
	/// data (ExtraChapter01), with its prefabs set up as the stage prefabs hold them.
	/// </summary>
	public class PuzzleGameFTests : GameTest
	{
		GameObject[] m_arrowPrefabs;

		public PuzzleGameFTests()
		{
			GlobalValue.challengeFlag = false;
			GlobalValue.extraStageFlag = false;
			GlobalValue.editStageFlag = false;
			TimeManager.SetTimeScale("Game", 1f);
		}

		static GameObject Prefab(string path, string tag = "Untagged")
		{
			GameObject go = (GameObject)Resources.Load("Prefabs/" + path);
			go.tag = tag;
			return go;
		}

		/// <summary>The prefabs the extra stage's level data names, as the game's prefabs hold them.</summary>
		void AuthorStagePrefabs()
		{
			Prefab("Puzzle/Ground_Normal", "PuzzleGround").AddComponent<GroundDefiner>().groundType = GroundType.Normal;
			Prefab("Puzzle/Ground_Hole", "PuzzleGround").AddComponent<GroundDefiner>().groundType = GroundType.Hole;
			Prefab("Puzzle/Star", "Pickup").AddComponent<PickupDefiner>().pickupType = PickupType.Star;

			GameObject goal = Prefab("Puzzle/Goal", "PuzzleElement");
			goal.AddComponent<ElementDefiner>().elementType = ElementType.Goal;
			EventToEvent relay = goal.AddComponent<EventToEvent>();
			relay.m_eventID = "OnReachGoal";
			relay.m_onlyObjectEvent = true;
			relay.eventOnEvent = new EventArray { eventArray = new[] { new EventElement { eventID = "PuzzleGameVictory", eventTarget = new Object[0] } } };

			MotionPlayer player = Prefab("Puzzle/Player_Gretel", "Player").AddComponent<MotionPlayer>();
			player.m_myCharacterName = "Gretel";
			player.m_animClip = new MotionPlayer.MyAnimClip { Run = new[] { new AnimationClip() }, IdleAction = new[] { new AnimationClip() } };
			player.m_effectList = new MotionPlayer.EffectList { StartArrow = Prefab("Effect/StartArrow") };

			GameObject cam = Prefab("Puzzle/PuzzleCamera", "MainCamera");
			cam.AddComponent<Camera>();
			cam.AddComponent<PuzzleCamera>();

			m_arrowPrefabs = new GameObject[5];
			for (int i = 0; i < 5; i++) {
				m_arrowPrefabs[i] = Prefab("Puzzle/Arrow" + i);
				m_arrowPrefabs[i].AddComponent<PuzzleArrow>().m_arrowType = (ArrowType)i;
			}
			PuzzleGameF game = Prefab("Puzzle/PuzzleGameF", "PuzzleGame").AddComponent<PuzzleGameF>();
			game.m_prefabArrow = m_arrowPrefabs;
			game.m_blockerTag = new string[0];
			game.m_dragHintHorizon = Prefab("Puzzle/DragHintHorizon");
			game.m_dragHintHorizon.AddComponent<MeshRenderer>();
			game.m_dragHintVertical = Prefab("Puzzle/DragHintVertical");
			game.m_dragHintVertical.AddComponent<MeshRenderer>();
		}

		/// <summary>Loads the bundled extra chapter as the game does at start and builds one of its stages.</summary>
		void BuildExtraStage(string stageName)
		{
			JsonHandler.instance.loadFile("ExtraChapter01", (name, data) => ServerSessionMgr.m_ExtraChapterJson = (ArrayList)data);
			ServerSessionMgr.ParseExtraChapterData(new DLevelList { data = ServerSessionMgr.m_ExtraChapterJson }, false);
			GlobalValue.extraStageFlag = true;
			GlobalValue.currExtraChapter = "Extra01";
			GlobalValue.currExtraStage = stageName;
			new GameObject("StageBuilder").AddComponent<ConstructStage>();
			EventManager.Broadcast("ConstructSceneFromSaveSlot");
			EngineLoop.Frame();
		}

		/// <summary>A tap at the centre of a cell, as DORTARENControl reads it: down one frame, up the next.</summary>
		static void TapCell(int x, int z)
		{
			Camera cam = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<Camera>();
			Vector3 screen = cam.WorldToScreenPoint(new Vector3(x * 15f, 0f, z * 15f));
			Input.SetTouches(new Touch { fingerId = 0, phase = TouchPhase.Began, position = screen });
			EngineLoop.Frame();
			Input.SetTouches(new Touch { fingerId = 0, phase = TouchPhase.Ended, position = screen });
			EngineLoop.Run(3);
		}

		[Fact]
		public void AnArrowPlacedOnTheGridTurnsThePlayerOntoTheGoalAndTheStageWins()
		{
			AuthorStagePrefabs();
			BuildExtraStage("Extra01-01");
			PuzzleGameF game = PuzzleGameF.Instance;
			Assert.Equal(PuzzleGameF.GameState.Place, game.currState);

			// The player starts at (0,0) facing up and the goal is at (4,4): a right arrow at (0,4).
			EventManager.Broadcast("ArrowSelected", null, true, ((int)ArrowType.Right).ToString());
			TapCell(0, 4);
			Assert.Equal(ArrowType.Right, game.m_mapArrow[0, 4].type);
			Assert.Equal(1, game.m_arrowAmount[(int)ArrowType.Right]);

			EventManager.Broadcast("GamePlayGo");
			Assert.Equal(PuzzleGameF.GameState.Run, game.currState);
			Assert.True(EngineLoop.RunUntil(() => game.currState == PuzzleGameF.GameState.Victory, 400));
			iVector3 at = MotionPlayer.instance.GetPosGrid();
			Assert.Equal(4, at.x);
			Assert.Equal(4, at.z);
		}
	}
}
