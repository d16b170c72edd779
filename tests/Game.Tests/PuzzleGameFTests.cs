/*
 * Builds puzzle stages from prefabs set up in code and from the bundled extra-chapter data, then
 * plays them by sending arrow choices, taps and events and running frames. AuthorStagePrefabs
 * makes the prefab paths the level data names, so it must run before a stage or editor is built.
 * BuildExtraStage loads ExtraChapter01, sets the extra-stage globals and lets ConstructStage build
 * the chosen stage in one frame. ScreenPoint maps a grid cell to the main camera's screen at 15
 * world units per cell, and TapCell and PlaceArrow use it. The tests then check the game state,
 * placed arrows, scores and UI messages.
 */
using System.Collections;
using System.Collections.Generic;
using Telmeno;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>A puzzle stage's prefabs and scene objects, set up as the game's prefabs hold them, and a player's taps.</summary>
	internal static class PuzzleScene
	{
		/// <summary>
		/// Every path is looked up under "Prefabs/". The tag is set only when one is given, and the
		/// object is returned so callers can add components.
		/// </summary>
		public static GameObject Prefab(string path, string tag = null)
		{
			GameObject go = UIKit.Prefab("Prefabs/" + path);
			if (tag != null) go.tag = tag;
			return go;
		}

		/// <summary>The prefabs the extra stages' level data names.</summary>
		public static void AuthorStagePrefabs()
		{
			// The PuzzleGround and Pickup tags are what the tests later count: 9 grounds after a
			// rebuild, 20 pickups in challenge mode.
			Prefab("Puzzle/Ground_Normal", "PuzzleGround").AddComponent<GroundDefiner>().groundType = GroundType.Normal;
			Prefab("Puzzle/Ground_Hole", "PuzzleGround").AddComponent<GroundDefiner>().groundType = GroundType.Hole;
			Prefab("Puzzle/Star", "Pickup").AddComponent<PickupDefiner>().pickupType = PickupType.Star;

			// The goal relays OnReachGoal as a PuzzleGameVictory event.
			GameObject goal = Prefab("Puzzle/Goal", "PuzzleElement");
			goal.AddComponent<ElementDefiner>().elementType = ElementType.Goal;
			EventToEvent relay = goal.AddComponent<EventToEvent>();
			relay.m_eventID = "OnReachGoal";
			relay.m_onlyObjectEvent = true;
			relay.eventOnEvent = UIKit.Events(UIKit.Element("PuzzleGameVictory"));

			GameObject gretel = Prefab("Puzzle/Player_Gretel", "Player");
			MotionPlayer player = gretel.AddComponent<MotionPlayer>();
			player.m_myCharacterName = "Gretel";
			player.m_animHandler = gretel.AddComponent<Animation>();
			player.m_animClip = UIKit.Clips(new MotionPlayer.MyAnimClip(), player.m_animHandler);
			player.m_effectList = new MotionPlayer.EffectList { StartArrow = Prefab("Effect/StartArrow") };

			// Tagged MainCamera so ScreenPoint finds it after a stage is built.
			GameObject cam = Prefab("Puzzle/PuzzleCamera", "MainCamera");
			cam.AddComponent<Camera>();
			cam.AddComponent<PuzzleCamera>();

			PuzzleGameF game = Prefab("Game/GridPuzzle/PuzzleGameF", "PuzzleGame").AddComponent<PuzzleGameF>();
			// Five arrow prefabs. Index i is cast to ArrowType, so each slot's index equals its
			// type's int value, the same value PlaceArrow sends as text.
			game.m_prefabArrow = new GameObject[5];
			for (int i = 0; i < 5; i++) {
				game.m_prefabArrow[i] = Prefab("Puzzle/Arrow" + i);
				game.m_prefabArrow[i].AddComponent<PuzzleArrow>().m_arrowType = (ArrowType)i;
			}
			// An empty list, so no tag counts as a blocker.
			game.m_blockerTag = new string[0];
			game.m_dragHintHorizon = Prefab("Puzzle/DragHintHorizon");
			game.m_dragHintHorizon.AddComponent<MeshRenderer>();
			game.m_dragHintVertical = Prefab("Puzzle/DragHintVertical");
			game.m_dragHintVertical.AddComponent<MeshRenderer>();
			game.m_prefabChallengeStar = Prefab("Puzzle/ChallengeStar", "Pickup");
			game.m_prefabChallengeStar.AddComponent<PickupDefiner>().pickupType = PickupType.Star;
			game.m_prefabChallengeTutorial = Prefab("UI/ChallengeTutorial");
			game.m_prefabPhotoCameraSystem = Prefab("UI/PhotoCameraSystem");
		}

		/// <summary>Loads the bundled extra chapter as the game does at start, and builds one of its stages.</summary>
		public static PuzzleGameF BuildExtraStage(string stageName)
		{
			AuthorStagePrefabs();
			// The callback stores the parsed array. The next line reads m_ExtraChapterJson, so it
			// relies on that value being stored by then.
			JsonHandler.instance.loadFile("ExtraChapter01", (name, data) => ServerSessionMgr.m_ExtraChapterJson = (ArrayList)data);
			ServerSessionMgr.ParseExtraChapterData(new DLevelList { data = ServerSessionMgr.m_ExtraChapterJson }, false);
			// These globals make the construct event build the named stage of chapter Extra01.
			GlobalValue.extraStageFlag = true;
			GlobalValue.currExtraChapter = "Extra01";
			GlobalValue.currExtraStage = stageName;
			new GameObject("StageBuilder").AddComponent<ConstructStage>();
			EventManager.Broadcast("ConstructSceneFromSaveSlot");
			// One frame builds the stage, and PuzzleGameF.Instance then holds its game.
			EngineLoop.Frame();
			return PuzzleGameF.Instance;
		}

		/// <summary>The stage scene's hit-ground effects, one per chapter.</summary>
		public static void SceneEffects()
		{
			GameObject go = new GameObject("EffectChooser");
			// Kept inactive while m_hitGround is filled, so the chooser only starts with all six
			// entries set.
			go.SetActive(false);
			EffectChooser c = go.AddComponent<EffectChooser>();
			c.m_hitGround = new EffectChooser.ChapterEffect[6];
			for (int i = 0; i < 6; i++)
				c.m_hitGround[i] = new EffectChooser.ChapterEffect { chapter = "Chapter0" + (i + 1) };
			go.SetActive(true);
		}

		/// <summary>A tap on the ground point under the main camera.</summary>
		public static void TapCell(int x, int z)
		{
			GameTest.Tap(ScreenPoint(x, z));
		}

		public static Vector3 ScreenPoint(int x, int z)
		{
			// Needs an object tagged MainCamera with a Camera component.
			Camera cam = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<Camera>();
			// Cell (4,4) maps from world (60, 0, 60).
			return cam.WorldToScreenPoint(new Vector3(x * 15f, 0f, z * 15f));
		}

		/// <summary>An arrow button pressed, then a tap on the cell.</summary>
		public static void PlaceArrow(ArrowType type, int x, int z)
		{
			// The type goes as its int value in text: ArrowType.Right is "3".
			EventManager.Broadcast("ArrowSelected", null, true, ((int)type).ToString());
			TapCell(x, z);
		}
	}

	/// <summary>
	/// Puzzle play on PuzzleGameF. The stages are extra stages that ConstructStage builds from the
	/// shipped level data (ExtraChapter01).
	/// </summary>
	public class PuzzleGameFTests : GameTest
	{
		[Fact]
		public void AnArrowPlacedOnTheGridTurnsThePlayerOntoTheGoalAndTheStageWins()
		{
			// Extra01-01 opens in the Place state, ready for arrows.
			PuzzleGameF game = PuzzleScene.BuildExtraStage("Extra01-01");
			Assert.Equal(PuzzleGameF.GameState.Place, game.currState);

			// The player starts at (0,0) facing up and the goal is at (4,4).
			PuzzleScene.PlaceArrow(ArrowType.Right, 0, 4);
			// The grid is indexed [x, z].
			Assert.Equal(ArrowType.Right, game.m_mapArrow[0, 4].type);
			// The Right stock drops by the arrow placed, leaving 1.
			Assert.Equal(1, game.m_arrowAmount[(int)ArrowType.Right]);

			EventManager.Broadcast("GamePlayGo");
			Assert.Equal(PuzzleGameF.GameState.Run, game.currState);
			Assert.True(EngineLoop.RunUntil(() => game.currState == PuzzleGameF.GameState.Victory, 400));
			// The player's grid cell is (4,4), the goal.
			iVector3 at = MotionPlayer.instance.GetPosGrid();
			Assert.Equal(new[] { 4, 4 }, new[] { at.x, at.z });
		}

		[Fact]
		public void WithNoTurnThePlayerWalksOffTheBoardAndTheStageIsLost()
		{
			PuzzleScene.SceneEffects();
			PuzzleGameF game = PuzzleScene.BuildExtraStage("Extra01-01");
			List<string> lose = UIKit.Listen("UIGame.Lose");
			List<string> randomStageEnd = UIKit.Listen("RandomStageEnd");

			// With no arrow she walks straight up column 0 and off the board, which ends in Lose
			// and the RandomStageEnd message.
			EventManager.Broadcast("GamePlayGo");
			Assert.True(EngineLoop.RunUntil(() => game.currState == PuzzleGameF.GameState.Lose, 400));
			Assert.NotEmpty(lose);
			Assert.NotEmpty(randomStageEnd);
		}

		[Fact]
		public void TheResultCountsStarsEachFallenEnemyOnceAndTheArrowsLeft()
		{
			PuzzleScene.SceneEffects();
			// Extra01-02 has a hole at (2,2). A witch walks into it, a wolf patrols into it and a
			// broomhound follows the player's column into it.
			Make<MotionEnemy>("Witch", e => {
				// Cells are 15 units apart. The witch starts on (2,0), below the hole at (2,2).
				e.transform.position = new Vector3(30f, 0f, 0f);
				e.m_animClip = UIKit.Clips(new MotionEnemy.MyAnimClip());
				e.m_effectList = new MotionEnemy.EffectList { StartArrow = PuzzleScene.Prefab("Effect/StartArrow") };
			});
			GameObject pathEnd = new GameObject("WolfPathVertex");
			pathEnd.transform.position = new Vector3(30f, 0f, 15f);
			Make<MotionPathWolf>("Wolf", w => {
				// The wolf starts on (2,3), faces down (180 degrees) and has its path end on
				// (2,1), so its patrol crosses the hole.
				w.transform.position = new Vector3(30f, 0f, 45f);
				w.transform.eulerAngles = new Vector3(0f, 180f, 0f);
				w.m_pathVertex = pathEnd;
				w.m_animClip = UIKit.Clips(new MotionPathWolf.MyAnimClip());
				w.m_effectList = new MotionPathWolf.EffectList();
			});
			Make<MotionBroom>("Broomhound", b => {
				// The broomhound starts on (3,2), next to the hole.
				b.transform.position = new Vector3(45f, 0f, 30f);
				b.m_animClip = UIKit.Clips(new MotionBroom.MyAnimClip());
				b.m_effectList = new MotionBroom.EffectList { StartArrow = PuzzleScene.Prefab("Effect/StartArrow") };
			});
			PuzzleGameF game = PuzzleScene.BuildExtraStage("Extra01-02");
			Heard result = UIKit.Listen("SetResultScore");
			List<string> star1 = UIKit.Listen("ReachStar1");
			List<string> star2 = UIKit.Listen("ReachStar2");

			PuzzleScene.PlaceArrow(ArrowType.Right, 0, 4);
			EventManager.Broadcast("GamePlayGo");
			Assert.True(EngineLoop.RunUntil(() => game.currState == PuzzleGameF.GameState.Victory, 400));
			// Skipping the victory animation moves the game straight to Result.
			EventManager.Broadcast("SkipVictoryAnim");
			Assert.Equal(PuzzleGameF.GameState.Result, game.currState);

			// One of the three stars (the one at (0,4)), three enemies, and 2+2+2+2+0 arrows less
			// the one placed.
			Dictionary<string, object> score = (Dictionary<string, object>)result.Extras[^1][0];
			// Worked out: 3 enemies make 3000, and 2+2+2+2+0 = 8 arrows less the one placed leave
			// 7, times 400 = 2800.
			Assert.Equal(3000, score["starscore"]);
			Assert.Equal(3000, score["enemydefeatscore"]);
			Assert.Equal(7 * 400, score["usedpiecescore"]);
			Assert.Equal("True:", star1[^1]);
			// Reaching one star sends ReachStar1 with True and ReachStar2 with False.
			Assert.Equal("False:", star2[^1]);
		}

		[Fact]
		public void AWolfWithAOneCellPathStandsStillAfterABatsShockWave()
		{
			GameObject pathEnd = new GameObject("WolfPathVertex");
			// The path end is the wolf's own start cell (3,2), so its path is one cell long.
			pathEnd.transform.position = new Vector3(45f, 0f, 30f);
			MotionPathWolf wolf = Make<MotionPathWolf>("Wolf", w => {
				w.transform.position = pathEnd.transform.position;
				w.m_pathVertex = pathEnd;
				w.m_animClip = UIKit.Clips(new MotionPathWolf.MyAnimClip());
				w.m_effectList = new MotionPathWolf.EffectList();
			});
			PuzzleScene.BuildExtraStage("Extra01-01");

			EventManager.Broadcast("BatShockWave");
			EngineLoop.Run(60);
			// Sixty frames after the shock wave the wolf is still on (45, 0, 30).
			Assert.Equal(new Vector3(45f, 0f, 30f), wolf.transform.position);
		}

		[Fact]
		public void WithAFriendTheGoalCountsOnceSheFollowsThePlayer()
		{
			PuzzleGameF game = PuzzleScene.BuildExtraStage("Extra01-01");
			// Red Riding Hood walks down column 0 toward the player and then follows her.
			MotionFriend friend = Make<MotionFriend>("RedRidingHood", f => {
				// She starts on (0,3) facing down column 0, toward the player at (0,0).
				f.transform.position = new Vector3(0f, 0f, 45f);
				f.transform.eulerAngles = new Vector3(0f, 180f, 0f);
				f.m_animClip = UIKit.Clips(new MotionFriend.MyAnimClip());
				f.m_effectList = new MotionFriend.EffectList { StartArrow = PuzzleScene.Prefab("Effect/StartArrow") };
			});
			PuzzleScene.PlaceArrow(ArrowType.Right, 0, 4);

			EventManager.Broadcast("GamePlayGo");
			Assert.True(EngineLoop.RunUntil(() => game.currState == PuzzleGameF.GameState.Victory, 400));
			iVector3 at = friend.GetPosGrid();
			// Her row at victory is z = 4, the goal's row, so she followed the player along it.
			Assert.Equal(4, at.z);
		}

		[Fact]
		public void ChallengeModeScattersStarsAndSharesOneArrowStock()
		{
			// Challenge mode is on before the stage is built, so the build goes into
			// PrepareChallenge.
			GlobalValue.challengeFlag = true;
			SaveSlot.instance.SaveData(SaveSlot.savetype.UNLOCK, (object)1, "FirstChallenge2");
			Make<MotionEnemy>("Witch", e => {
				e.m_animClip = UIKit.Clips(new MotionEnemy.MyAnimClip());
				e.m_effectList = new MotionEnemy.EffectList();
			});
			List<string> startPanel = UIKit.Listen("LoadChallengeStartPanel");
			List<string> gold = UIKit.Listen("SetReachGoldDistanceLabel");
			List<string> piece0 = UIKit.Listen("SetPieceText0");
			List<string> piece3 = UIKit.Listen("SetPieceText3");
			PuzzleGameF game = PuzzleScene.BuildExtraStage("Extra01-01");
			EngineLoop.Frame();

			Assert.Equal(PuzzleGameF.GameState.PrepareChallenge, game.currState);
			Assert.NotEmpty(startPanel);
			// The authored witch is removed in challenge mode.
			Assert.Null(GameObject.Find("Witch"));
			// The three authored stars give way to 80% of the 25 free cells; gold is 90% of those.
			Assert.Equal(20, GameObject.FindGameObjectsWithTag("Pickup").Length);
			Assert.Equal("True:18", gold[^1]);
			// Piece 0 shows the shared stock of 5.
			Assert.Equal("True:5", piece0[^1]);

			EventManager.Broadcast("ChallengePlayStart");
			Assert.Equal(PuzzleGameF.GameState.Place, game.currState);
			EngineLoop.Frame();
			PuzzleScene.PlaceArrow(ArrowType.Right, 0, 4);
			Assert.Equal(ArrowType.Right, game.m_mapArrow[0, 4].type);
			// One right arrow takes 1 from the shared stock: both piece 0 and piece 3 show 4.
			Assert.Equal("True:4", piece0[^1]);
			Assert.Equal("True:4", piece3[^1]);
		}

		[Fact]
		public void TheHintTutorialGivesFourHintsAndItsLabelShowsThem()
		{
			MenuScene.BootToMainMenu();
			PuzzleScene.BuildExtraStage("Extra01-01");
			List<string> shown = UIKit.Listen("SetTutorialItemHintNum");

			EventManager.Broadcast("TutorialHintStart");
			// The hint count is shown once as 4 and saved as 4 in HINT_COUNT.
			Assert.Equal(new[] { "True:4" }, shown);
			Assert.Equal(4, SaveSlot.instance.GetData(SaveSlot.savetype.HINT_COUNT));
		}

		[Fact]
		public void AHintShowsTheAnswerUntilPlayStarts()
		{
			PuzzleHintBox box = Make<PuzzleHintBox>("HintBox", b => {
				// The box is tagged Hintbox and given a renderer, since the test reads its
				// material's alpha.
				b.tag = "Hintbox";
				b.gameObject.AddComponent<MeshRenderer>();
			});
			Make<PuzzleHintManager>("Hints");
			EngineLoop.Run(5);
			Assert.False(PuzzleHintManager.hintUsed);
			// Before any hint the box is fully transparent.
			Assert.Equal(0f, box.renderer.material.color.a);

			EventManager.Broadcast("ItemHint");
			EngineLoop.Run(10);
			Assert.True(box.renderer.material.color.a > 0f);
			// Using a hint records UseHint as "True" for the current stage.
			Assert.Equal("True", SaveSlot.instance.GetData(SaveSlot.savetype.CURRENT_PLAYING_STAGE2, "UseHint", 0));

			EventManager.Broadcast("GamePlayGo");
			EngineLoop.Run(5);
			// Starting play fades the box back to an alpha of 0.
			Assert.Equal(0f, box.renderer.material.color.a);
		}
	}
}
