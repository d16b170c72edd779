using System.Collections;
using System.Collections.Generic;
using Telmeno;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class GameNormalTests : GameTest
	{
		const float Grid = 15f;
		GameNormal m_game;
		Camera m_camera;
		Heard m_result;
		List<string> m_heard;

		static GameObject WithRenderer(string name)
		{
			GameObject go = new GameObject(name);
			go.AddComponent<MeshRenderer>();
			return go;
		}

		/// <summary>
		/// The stage's scene: the camera over a 5 x 5 board of floor tiles on the ground layer, the
		/// game with its arrow prefabs and stock (up, down, left 1, right 2, jump 1), and the relay
		/// that starts the characters when the puzzle starts. Unless keepArrows, the trash is pressed
		/// first, so the board starts empty whatever an earlier play of the level left.
		/// </summary>
		void MakeStage(bool keepArrows = false)
		{
			Hashtable levels = new Hashtable();
			levels["1"] = new LevelInfo { Chapter = "Chapter01", Stage = 1, LevelName = "Stage01-01", Enable = "TRUE", RetryEnergy = 1, NextChapter = "Chapter01", NextStage = 2, NextLevelName = "Stage01-02" };
			levels["2"] = new LevelInfo { Chapter = "Chapter01", Stage = 2, LevelName = "Stage01-02", Enable = "TRUE", NextChapter = "Chapter01", NextStage = 3 };
			LevelInfoManager.instance = new LevelInfoManager { LevelInfoList = levels };
			Application.LoadLevel("Stage01-01");
			EngineLoop.Frame();

			m_camera = new GameObject("Camera").AddComponent<Camera>();
			m_camera.tag = "MainCamera";
			m_camera.transform.position = new Vector3(2 * Grid, 100f, 2 * Grid);
			m_camera.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
			for (int i = 0; i < 5; i++)
				for (int j = 0; j < 5; j++)
				{
					GameObject spot = new GameObject("Floor");
					spot.tag = "Floor";
					spot.layer = LayerMask.NameToLayer("Ground");
					spot.transform.position = new Vector3(i * Grid, 0f, j * Grid);
					// The floor tile's collider, its top at the characters' feet.
					BoxCollider tile = spot.AddComponent<BoxCollider>();
					tile.center = new Vector3(0f, -0.5f, 0f);
					tile.size = new Vector3(Grid, 1f, Grid);
				}

			Transform[] arrows = new Transform[5];
			for (int i = 0; i < arrows.Length; i++)
			{
				GameObject arrow = UIKit.Prefab("Arrow" + i);
				arrow.AddComponent<BoxCollider>().isTrigger = true;
				arrow.AddComponent<MeshRenderer>();
				PuzzleBox box = arrow.AddComponent<PuzzleBox>();
				box.boxType = (PieceType)i;
				box.m_effectPlaceArrow = box.m_effectPlaceJump = UIKit.Prefab("ArrowPlaceEffect");
				box.m_effectTriggeredArrow = box.m_effectTriggeredGreenArrow = box.m_effectTriggeredJump = UIKit.Prefab("ArrowTriggerEffect");
				arrows[i] = arrow.transform;
			}
			m_game = Make<GameNormal>("Game", g =>
			{
				g.tag = "DORTARENGame";
				g.m_placingTag = new[] { "Floor" };
				g.m_blockerTag = new string[0];
				g.m_challengeBlockTag = new string[0];
				g.m_placeSpotH = WithRenderer("PlaceSpotH");
				g.m_placeSpotV = WithRenderer("PlaceSpotV");
				g.m_drawHintBox = UIKit.Prefab("DrawHintBox");
				g.m_prefabBox = arrows;
				g.m_numPieceCount = new[] { 1, 1, 1, 2, 1 };
			});
			m_result = UIKit.Listen("SetResultScore");
			m_heard = UIKit.Log(null, "OnArrowSet", "UIGame.Lose", "UIGameLoadLevel", "OnPlayerLose");
			EngineLoop.Run(2);
			if (!keepArrows)
				EventManager.Broadcast("RecyclePiece", null, true, "StartRecycle");
		}

		PuzzlePlayer MakeCharacter(string name, string tag, Vector3 position)
		{
			return Make<PuzzlePlayer>(name, p =>
			{
				p.tag = tag;
				p.transform.position = position;
				p.gameObject.AddComponent<BoxCollider>();
				p.gameObject.AddComponent<Rigidbody>();
				p.m_animClip = UIKit.Clips(new PuzzlePlayer.MyAnimClip(), p.gameObject.AddComponent<Animation>());
			});
		}

		GoalKeeper MakeGoalKeeper(Vector3 position)
		{
			return Make<GoalKeeper>("GoalKeeper", k =>
			{
				k.tag = "Enemy";
				k.transform.position = position;
				k.gameObject.AddComponent<BoxCollider>();
				k.gameObject.AddComponent<Rigidbody>();
				k.gameObject.AddComponent<ConstantForce>();
				UIKit.Clips(k, k.gameObject.AddComponent<Animation>());
				k.m_effectStartArrow = UIKit.Prefab("KeeperHintArrow");
				k.m_effectRunObj = new GameObject("KeeperRunEffect");
				k.m_effectRunObj.AddComponent<ParticleSystem>();
			});
		}

		DORTARENGoal MakeGoal(Vector3 position)
		{
			return Make<DORTARENGoal>("Goal", g =>
			{
				g.m_eventID = "AskName";
				g.m_onlyObjectEvent = true;
				g.transform.position = position;
				g.gameObject.AddComponent<BoxCollider>().isTrigger = true;
				g.animTarget = g.gameObject;
				g.goalAnimArray = new[] { new DORTARENGoal.GoalAnimInfo { charName = "Gretel", charAnim = new AnimationClip { name = "GoalEat" }, animEvent = "GoalEat" } };
			});
		}

		/// <summary>A finger on the board cell; the touch input reads it, the game a frame later.</summary>
		void Finger(TouchPhase phase, int x, int z)
		{
			Finger(phase, m_camera.WorldToScreenPoint(new Vector3(x * Grid, 0f, z * Grid)));
		}

		/// <summary>Picks the arrow on the panel, then taps the cell to set one there.</summary>
		void SetArrow(int piece, int x, int z)
		{
			EventManager.Broadcast("ArrowSelected", null, true, piece.ToString());
			Finger(TouchPhase.Began, x, z);
			Finger(TouchPhase.Ended, x, z);
			EngineLoop.Frame();
		}

		static PuzzleBox ArrowAt(int x, int z)
		{
			foreach (Object o in Object.FindObjectsOfType(typeof(PuzzleBox)))
			{
				PuzzleBox box = (PuzzleBox)o;
				if (box.transform.position == new Vector3(x * Grid, 1f, z * Grid)) return box;
			}
			return null;
		}

		[Fact]
		public void ClearedStageScoresTheDefeatedEnemiesAndUnlocksTheNextStage()
		{
			MakeStage();
			PuzzlePlayer player = MakeCharacter("Gretel", "Player", Vector3.zero);
			PuzzlePlayer witch = MakeCharacter("Witch", "Enemy", new Vector3(2 * Grid, 0f, 2 * Grid));
			GoalKeeper keeper = MakeGoalKeeper(new Vector3(3 * Grid, 0f, 3 * Grid));
			DORTARENGoal goal = MakeGoal(new Vector3(0f, 0f, 4 * Grid));
			EngineLoop.Run(3);
			Assert.Equal(PuzzleGameD.GameState.Place, m_game.GetCurrState());

			SetArrow((int)PieceType.Right, 2, 1);
			Assert.NotNull(ArrowAt(2, 1));
			Assert.Equal(1, m_game.m_numPieceCount[(int)PieceType.Right]);
			Assert.Contains("OnArrowSet:True:", m_heard);

			EventManager.Broadcast("GamePlayGo", null);
			Assert.Equal(PuzzleGameD.GameState.Run, m_game.GetCurrState());

			// Gretel runs up her column on the floor tiles to the goal, while the witch and the
			// keeper, knocked off the board, fall below their death heights and die.
			witch.transform.position = new Vector3(2 * Grid, -20f, 2 * Grid);
			keeper.transform.position = new Vector3(3 * Grid, -20f, 3 * Grid);
			Assert.True(EngineLoop.RunUntil(() => witch == null && keeper == null && player.transform.position.z >= 4 * Grid, 60));
			Assert.Equal("RUN", player.m_debugState);

			goal.SendMessage("OnTriggerEnter", player.collider);
			Assert.Equal(PuzzleGameD.GameState.End, m_game.GetCurrState());
			Assert.Equal("VICTORY", player.m_debugState);
			Assert.Equal("Stage01-02", ServerSessionMgr.m_sCurrentPlayLevel);

			EventManager.Broadcast("GameStateEndFinished", null);
			Assert.Equal(PuzzleGameD.GameState.Result, m_game.GetCurrState());
			Dictionary<string, object> score = (Dictionary<string, object>)m_result.Extras[^1][0];
			Assert.Equal(2000, score["enemydefeatscore"]);
			Assert.Equal(5 * 400, score["usedpiecescore"]);
			Assert.Equal(1, System.Convert.ToInt32(SaveSlot.instance.GetData(SaveSlot.savetype.UNLOCK, "Stage01-02", 0)));
		}

		[Fact]
		public void DrawnStrokeLaysAnArrowWhereItStartsAndAtEachTurnFromStock()
		{
			MakeStage();

			// Right from (1,1) over (2,1) to (3,1), then up to (3,2), on free cells.
			Finger(TouchPhase.Began, 1, 1);
			Finger(TouchPhase.Moved, 2, 1);
			Finger(TouchPhase.Moved, 3, 1);
			Finger(TouchPhase.Moved, 3, 2);
			Finger(TouchPhase.Ended, 3, 2);
			Assert.Equal(PieceType.Right, ArrowAt(1, 1).boxType);
			Assert.Null(ArrowAt(2, 1));
			Assert.Equal(PieceType.Up, ArrowAt(3, 1).boxType);
			Assert.Null(ArrowAt(3, 2));
			Assert.Equal(new[] { 0, 1, 1, 1, 1 }, m_game.m_numPieceCount);

			// With no up arrow left, a turn up places nothing.
			Finger(TouchPhase.Began, 0, 3);
			Finger(TouchPhase.Moved, 0, 4);
			Finger(TouchPhase.Ended, 0, 4);
			Assert.Null(ArrowAt(0, 3));
			Assert.Equal(new[] { 0, 1, 1, 1, 1 }, m_game.m_numPieceCount);
		}

		[Fact]
		public void ArrowDroppedOffTheBoardGoesBackToStockAndOneTouchedOnTheRunTurnsThePlayer()
		{
			MakeStage();
			PuzzlePlayer player = MakeCharacter("Gretel", "Player", Vector3.zero);
			EngineLoop.Run(2);

			// Dragged off the panel, carried over the board and let go past its edge.
			Finger(TouchPhase.Began, 1, 1);
			EventManager.Broadcast("ArrowDrag", null, true, ((int)PieceType.Left).ToString());
			Assert.Equal(0, m_game.m_numPieceCount[(int)PieceType.Left]);
			Finger(TouchPhase.Moved, 7, 1);
			Finger(TouchPhase.Ended, 7, 1);
			EngineLoop.Frame();
			Assert.Empty(Object.FindObjectsOfType(typeof(PuzzleBox)));
			Assert.Equal(1, m_game.m_numPieceCount[(int)PieceType.Left]);

			// She runs up onto the arrow's tile, which turns her right along that row.
			SetArrow((int)PieceType.Right, 0, 1);
			EventManager.Broadcast("GamePlayGo", null);
			Assert.True(EngineLoop.RunUntil(() => player.transform.position.z >= Grid, 20));
			ArrowAt(0, 1).SendMessage("OnTriggerEnter", player.collider);
			EngineLoop.Run(5);
			Assert.Equal("RUN", player.m_debugState);
			Assert.True(player.transform.position.x > 0f);
			Assert.Equal(Grid, player.transform.position.z);
		}

		[Fact]
		public void PlayerFallingOffLosesAndRetryReloadsTheStageWithItsArrows()
		{
			MakeStage();
			EnergyManager.SetCurrEnergy(5);
			PuzzlePlayer player = MakeCharacter("Gretel", "Player", Vector3.zero);
			EngineLoop.Run(2);
			SetArrow((int)PieceType.Right, 2, 2);
			EventManager.Broadcast("GamePlayGo", null);

			// She runs up past the board's last tile and falls; the drop itself is the physics'.
			Assert.True(EngineLoop.RunUntil(() => player.m_debugState == "FALL", 90));
			Assert.True(player.transform.position.z > 4.5f * Grid);
			player.transform.position = new Vector3(0f, -20f, player.transform.position.z);
			EngineLoop.Run(60);
			Assert.Equal(PuzzleGameD.GameState.Lose, m_game.GetCurrState());
			Assert.Contains("OnPlayerLose:True:", m_heard);
			Assert.Contains("UIGame.Lose:True:", m_heard);

			EventManager.Broadcast("Lose-Retry", null);
			Assert.Contains("UIGameLoadLevel:True:Stage01-01", m_heard);
			Assert.Equal(4, EnergyManager.GetCurrEnergy());

			// The game's UI loads the stage again: the arrow set before is back, taken from stock.
			MakeStage(true);
			Assert.Equal(PieceType.Right, ArrowAt(2, 2).boxType);
			Assert.Equal(1, m_game.m_numPieceCount[(int)PieceType.Right]);
		}

		[Fact]
		public void WitchCatchingGretelLosesTheStage()
		{
			MakeStage();
			PuzzlePlayer player = MakeCharacter("Gretel", "Player", Vector3.zero);
			PuzzlePlayer witch = MakeCharacter("Witch", "Enemy", new Vector3(Grid, 0f, 0f));
			EnemyAtkCollider claws = Make<EnemyAtkCollider>("Claws", c =>
			{
				c.transform.parent = witch.transform;
				c.gameObject.AddComponent<BoxCollider>().isTrigger = true;
			});
			EngineLoop.Run(2);
			EventManager.Broadcast("GamePlayGo", null);

			claws.SendMessage("OnTriggerEnter", player.collider);
			Assert.Equal("CATCH", witch.m_debugState);
			Assert.Equal("CATCH", player.m_debugState);
			Assert.Contains("OnPlayerLose:True:", m_heard);
			EngineLoop.Run(10);
			Assert.Equal("LOSE", player.m_debugState);
			Assert.Equal("CATCH", witch.m_debugState);
			Assert.Equal(PuzzleGameD.GameState.Lose, m_game.GetCurrState());
		}
	}
}
