/*
 * Drives the level editors with simulated touches and broadcast events, then checks what they
 * leave in the scene. EditorScene sets up the camera, item lists and PuzzleEditor. Drag and
 * PuzzleScene.TapCell then paint at screen points worked out from cell coordinates, and
 * EditorItemsAt reads the painted items back by name and world position. The tests carry on into
 * the play scenes (EditorPlay, EditPlayLevel), a server round trip and a CSV export. After each
 * level load they rebuild the objects the next scene reads.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Telmeno;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// The level editors: PuzzleEditor with EditorPlay, the tile editor EditLevel with EditPlayLevel,
	/// and the level export through ConstructLevelInfo.
	/// </summary>
	public class LevelEditorTests : GameTest
	{
		/// <summary>
		/// Builds one palette entry. The editor prefab is tagged EditorItem so EditorItemsAt can
		/// find its clones; the in-game prefab is the one the play scene builds. isUnique is passed
		/// through as given, and the player and goal use true.
		/// </summary>
		static EditorPrefabDefiner.EditorPrefab Item(string name, string inGame, bool unique)
		{
			return new EditorPrefabDefiner.EditorPrefab {
				prefabInEditor = PuzzleScene.Prefab("Editor/" + name, "EditorItem"),
				prefabInGame = PuzzleScene.Prefab(inGame),
				isUnique = unique
			};
		}

		/// <summary>The editor's item lists: one ground, and the player and goal elements.</summary>
		static void EditorItems()
		{
			// The element list holds the player, then the goal. The tests place the player,
			// broadcast EditorObjectNext, then place the goal, so they rely on this order.
			Make<EditorPrefabDefiner>("EditorPrefabDefiner", d => {
				d.groundList = new[] { Item("Ground", "Puzzle/Ground_Normal", false) };
				d.elementList = new[] { Item("Player", "Puzzle/Player_Gretel", true), Item("Goal", "Puzzle/Goal", true) };
			});
		}

		/// <summary>The editor scene: its camera looking down on the 5x5 board and the editor.</summary>
		static void EditorScene()
		{
			PuzzleScene.AuthorStagePrefabs();
			EditorItems();
			// Cells are 15 world units apart (see PuzzleScene.ScreenPoint), so the 5x5 board spans
			// 0 to 60 on x and z. The camera sits 100 units above its centre (30, 30) and looks
			// straight down, so every cell maps to a point on screen.
			GameObject cam = new GameObject("EditorCamera");
			cam.tag = "MainCamera";
			cam.AddComponent<Camera>();
			cam.transform.position = new Vector3(30f, 100f, 30f);
			cam.transform.eulerAngles = new Vector3(90f, 0f, 0f);
			// The editor gets a fresh transform to use as its preview item.
			Make<PuzzleEditor>("PuzzleEditor", e => e.m_previewItemTrans = new GameObject("Preview").transform);
			// One frame lets the new components start before the first touch arrives.
			EngineLoop.Frame();
		}

		/// <summary>One finger drawn across the cells, a frame on each.</summary>
		static void Drag(params int[] cells)
		{
			// Declared outside the loop so the Ended touch below is sent at the last cell visited.
			Vector3 at = Vector3.zero;
			// Cells come in x,z pairs. Drag(2, 2) sends one Began at (2,2) and then the Ended.
			for (int i = 0; i < cells.Length; i += 2) {
				at = PuzzleScene.ScreenPoint(cells[i], cells[i + 1]);
				// Only the first pair begins the touch; the later ones move the same finger 0.
				Input.SetTouches(new Touch { fingerId = 0, phase = i == 0 ? TouchPhase.Began : TouchPhase.Moved, position = at });
				EngineLoop.Frame();
			}
			Input.SetTouches(new Touch { fingerId = 0, phase = TouchPhase.Ended, position = at });
			// Three frames after the lift give the editor time to finish the stroke.
			EngineLoop.Run(3);
		}

		/// <summary>Where the items of that name stand on the board (the editor's preview is below it).</summary>
		static List<Vector3> EditorItemsAt(string name)
		{
			// Collects world positions, so a cell (x,z) shows up as (15x, 0, 15z).
			List<Vector3> at = new List<Vector3>();
			foreach (GameObject go in GameObject.FindGameObjectsWithTag("EditorItem"))
				if (go.name == name + "(Clone)" && go.transform.position.y == 0f) at.Add(go.transform.position);
			return at;
		}

		/// <summary>Ground along row 0 with the player on (0,0) and the goal on (4,0), and two right arrows.</summary>
		static void PaintRowStage()
		{
			// Five cells along row 0, so five ground items.
			Drag(0, 0, 1, 0, 2, 0, 3, 0, 4, 0);
			// Switches taps from the ground list to the element list before the player is placed.
			EventManager.Broadcast("EditorItemLayer");
			PuzzleScene.TapCell(0, 0);
			EventManager.Broadcast("EditorObjectNext");
			PuzzleScene.TapCell(4, 0);
			// The argument is the arrow type's index as text, the same form PlaceArrow sends.
			// Index 3 is ArrowType.Right, so these two calls give the stage two right arrows.
			EventManager.Broadcast("ArrowCountAdd", null, true, "3");
			EventManager.Broadcast("ArrowCountAdd", null, true, "3");
		}

		[Fact]
		public void AnEditedMapIsPlayedAsAStageAndTheWinReturnsToTheEditor()
		{
			// Starts from an empty board: 5 drags of 5 cells give the 25 ground items checked
			// below.
			EditorScene();
			// Ground on every cell, the player at (0,0) facing up and the goal at (4,4).
			for (int z = 0; z < 5; z++)
				Drag(0, z, 1, z, 2, z, 3, z, 4, z);
			EventManager.Broadcast("EditorItemLayer");
			PuzzleScene.TapCell(0, 0);
			EventManager.Broadcast("EditorObjectNext");
			PuzzleScene.TapCell(4, 4);
			// The goal erased and painted back on its cell stays.
			EventManager.Broadcast("EditorItemErase");
			PuzzleScene.TapCell(4, 4);
			EventManager.Broadcast("EditorItemPaint");
			PuzzleScene.TapCell(4, 4);
			EngineLoop.Frame();
			// 5 rows times 5 cells. The erase and repaint of the goal does not touch the ground
			// layer.
			Assert.Equal(25, EditorItemsAt("Ground").Count);
			// Cell (4,4) is world (60, 0, 60).
			Assert.Equal(new Vector3(60f, 0f, 60f), EditorItemsAt("Goal")[0]);

			// Starting play loads the EditPlay level and sets editStageFlag, which Win-Map clears
			// later.
			EventManager.Broadcast("EditorStartPlay");
			EngineLoop.Frame();
			Assert.Equal("EditPlay", Application.loadedLevelName);
			Assert.True(GlobalValue.editStageFlag);

			// The play scene builds the saved map as a stage.
			EditorItems();
			Make<EditorPlay>("EditorPlay", p => {
				p.m_prefabGameSystem = PuzzleScene.Prefab("Game/GridPuzzle/PuzzleGameF");
				p.m_prefabMainCamera = PuzzleScene.Prefab("Puzzle/PuzzleCamera");
			});
			// Two frames let EditorPlay build the game system and camera from the saved map.
			EngineLoop.Run(2);
			PuzzleGameF game = PuzzleGameF.Instance;
			Assert.Equal(PuzzleGameF.GameState.Place, game.currState);
			Assert.Equal(GroundType.Normal, game.m_mapGround[4, 4].type);
			Assert.Equal(ElementType.Goal, game.m_mapElement[4, 4].type);

			// The player walks up column 0 from (0,0). The right arrow at (0,4) turns her along
			// row 4 to the goal at (4,4).
			PuzzleScene.PlaceArrow(ArrowType.Right, 0, 4);
			EventManager.Broadcast("GamePlayGo");
			// Gives the walk up to 400 frames to reach Victory.
			Assert.True(EngineLoop.RunUntil(() => game.currState == PuzzleGameF.GameState.Victory, 400));

			// Listens before the broadcast so the level load it triggers is recorded.
			List<string> loads = UIKit.Listen("UIGameLoadLevel");
			EventManager.Broadcast("Win-Map");
			// One load request, for EditStage, and "True" leads the recorded message.
			Assert.Equal(new[] { "True:EditStage" }, loads);
			Assert.False(GlobalValue.editStageFlag);
		}

		[Fact]
		public void AMapUploadedToTheServerLoadsBackIntoTheEditor()
		{
			// The object stays inactive while its components are added, so they only run their
			// setup once useEmulator is already set.
			GameObject server = new GameObject("StageEntry");
			server.SetActive(false);
			server.AddComponent<HttpHandler>().useEmulator = true;
			server.AddComponent<ServerSessionUpdate>();
			server.SetActive(true);
			EditorScene();
			// Listens before painting so every arrow-count update for index 3 is recorded.
			List<string> rightArrows = UIKit.Listen("SetPieceText3");
			PaintRowStage();
			// The upload is a snapshot of PaintRowStage's map: five ground cells, the goal at
			// (4,0) and two right arrows.
			PuzzleEditor.Instance.SaveMapToServer();
			EngineLoop.Run(3);

			// Changed after the upload: ground on (2,2) and a third arrow.
			EventManager.Broadcast("EditorItemLayer");
			// Cell (2,2) is world (30, 0, 30), the ground position that must be gone after the
			// reload.
			Drag(2, 2);
			EventManager.Broadcast("ArrowCountAdd", null, true, "3");
			// 5 from the row plus (2,2).
			Assert.Equal(6, EditorItemsAt("Ground").Count);
			// The third ArrowCountAdd raised the right-arrow text to 3.
			Assert.Equal("True:3", rightArrows[^1]);

			ArrayList ids = null;
			// Keeps the id list, the second data entry of the response.
			MessageDispatcher.OnMessageDispatch list = msg => ids = (ArrayList)msg.data[1];
			MessageDispatcher.AddEventListener(MessageMode.DEDITLEVELLIST_RESPONSE, list);
			ServerSessionMgr.GetEditLevelList();
			EngineLoop.Run(3);
			// The listener comes off as soon as the list has arrived, so later responses do not
			// overwrite ids.
			MessageDispatcher.RemoveEventListener(MessageMode.DEDITLEVELLIST_RESPONSE, list);
			// The last id is taken as the map uploaded above, and the assertions below depend on
			// that.
			ServerSessionMgr.GetEditLevel((string)ids[^1]);
			EngineLoop.Run(3);

			List<Vector3> ground = EditorItemsAt("Ground");
			// The reload replaces the edited map: back to the five row cells, without (2,2), with
			// the goal at (4,0) = (60, 0, 0) and two arrows.
			Assert.Equal(5, ground.Count);
			Assert.DoesNotContain(new Vector3(30f, 0f, 30f), ground);
			Assert.Equal(new Vector3(60f, 0f, 0f), EditorItemsAt("Goal")[0]);
			Assert.Equal("True:2", rightArrows[^1]);
		}

		[Fact]
		public void AnEditedStageWonAndUploadedIsDownloadedAndBuiltWithItsObjectsAndArrowStock()
		{
			// This test boots to the main menu first, since it uploads and then downloads through
			// the save and server session.
			MenuScene.BootToMainMenu();
			EditorScene();
			// An L of ground up column 0 and along row 4, the player on (0,0), the goal on (4,4), two right arrows.
			Drag(0, 0, 0, 1, 0, 2, 0, 3, 0, 4, 1, 4, 2, 4, 3, 4, 4, 4);
			EventManager.Broadcast("EditorItemLayer");
			PuzzleScene.TapCell(0, 0);
			EventManager.Broadcast("EditorObjectNext");
			PuzzleScene.TapCell(4, 4);
			EventManager.Broadcast("ArrowCountAdd", null, true, "3");
			EventManager.Broadcast("ArrowCountAdd", null, true, "3");
			EventManager.Broadcast("EditorStartPlay");
			EngineLoop.Frame();
			EditorItems();
			Make<EditorPlay>("EditorPlay", p => {
				p.m_prefabGameSystem = PuzzleScene.Prefab("Game/GridPuzzle/PuzzleGameF");
				p.m_prefabMainCamera = PuzzleScene.Prefab("Puzzle/PuzzleCamera");
			});
			EngineLoop.Run(2);
			PuzzleScene.PlaceArrow(ArrowType.Right, 0, 4);
			EventManager.Broadcast("GamePlayGo");
			Assert.True(EngineLoop.RunUntil(() => PuzzleGameF.Instance.currState == PuzzleGameF.GameState.Victory, 400));
			// The chapter and stage names given here are the ones the extra-stage globals name
			// below.
			PuzzleGameF.Instance.UploadLevelToServer("Edited", "Edited-01", "100", "1");
			EngineLoop.Run(3);

			// The extra stages' download brings it into the save, and the construct scene builds it.
			List<string> complete = UIKit.Listen("GetLevelListComplete");
			// Waits up to 60 frames for the download to report GetLevelListComplete.
			EventManager.Broadcast("ExtraDownloadBegin");
			Assert.True(EngineLoop.RunUntil(() => complete.Count > 0, 60));
			// These three globals pick the downloaded stage for ConstructStage to build.
			GlobalValue.extraStageFlag = true;
			GlobalValue.currExtraChapter = "Edited";
			GlobalValue.currExtraStage = "Edited-01";
			Application.LoadLevel("ConstructScene");
			EngineLoop.Frame();
			new GameObject("StageBuilder").AddComponent<ConstructStage>();
			// The broadcast's true result is asserted, so the build event must have been handled.
			Assert.True(EventManager.Broadcast("ConstructSceneFromSaveSlot"));
			EngineLoop.Frame();
			PuzzleGameF game = PuzzleGameF.Instance;
			// Read before any arrow is placed: two right arrows at index 3, as authored in the
			// editor.
			Assert.Equal(new[] { 0, 0, 0, 2, 0 }, game.m_arrowAmount);
			Assert.Equal(9, GameObject.FindGameObjectsWithTag("PuzzleGround").Length);
			// The same route as in the editor play test still wins on the rebuilt board.
			PuzzleScene.PlaceArrow(ArrowType.Right, 0, 4);
			EventManager.Broadcast("GamePlayGo");
			Assert.True(EngineLoop.RunUntil(() => game.currState == PuzzleGameF.GameState.Victory, 400));
		}

		[Fact]
		public void AStageIsExportedAsOneLevelRow()
		{
			PuzzleGameF game = PuzzleScene.BuildExtraStage("Extra01-01");
			// The file lies in the local CSV data folder and is deleted in finally, whether or not
			// the assertions pass.
			string file = UtilityConfig.instance.csvDataPathLocal + "ttt.csv";
			try {
				Assert.True(game.WriteStageToCSV());
				string[] lines = File.ReadAllLines(file);
				// The stage's row is the last line of the file.
				string[] row = lines[lines.Length - 1].Split(',');

				// Width, height, backgrounds, BGM, camera, Dir, game class, TileIndex, SpecialData,
				// SlotStatus, ArrowAmount, Others: one entry per piece in each list, every cell of
				// the board among the tiles, and the stage's arrows.
				Assert.Equal(12, row.Length);
				Assert.Equal(new[] { "5", "5" }, new[] { row[0], row[1] });
				Assert.Equal("Game/GridPuzzle/PuzzleGameF", row[6]);
				string[] tiles = row[7].Split(';');
				// Dir, TileIndex, SpecialData and SlotStatus each hold one ';'-separated entry per
				// piece, so all four have the same count.
				Assert.Equal(tiles.Length, row[5].Split(';').Length);
				Assert.Equal(tiles.Length, row[8].Split(';').Length);
				Assert.Equal(tiles.Length, row[9].Split(';').Length);
				// Indices 0 to 24 must each appear, so every cell of the 5x5 board is among the
				// tiles.
				for (int i = 0; i < 25; i++)
					Assert.Contains(i.ToString(), tiles);
				Assert.Equal("2;2;2;2;1", row[10]);
			} finally {
				File.Delete(file);
			}
		}

		[Fact]
		public void TheTileEditorSavesTheMapItsPlayTestReads()
		{
			// A map saved earlier: 3x3, floor on (0,0) and the player start on (2,1).
			string mapFile = Path.Combine(Application.persistentDataPath, "tempMap");
			// The file is the width and height, then four lines per cell.
			List<string> lines = new List<string> { "3", "3" };
			for (int i = 0; i < 3; i++)
				for (int j = 0; j < 3; j++)
					lines.AddRange(new[] { i == 0 && j == 0 ? "0" : "-1", "0", i == 2 && j == 1 ? "0" : "-1", "0" });
			File.WriteAllLines(mapFile, lines);

			Transform floor = PuzzleScene.Prefab("Edit/Floor", "EditorItem").transform;
			Transform start = PuzzleScene.Prefab("Edit/Start", "EditorItem").transform;
			Transform follow = new GameObject("CameraTarget").transform;
			// (15, 0, 15) is the centre of a 3x3 board whose cells lie 0 to 30 apart.
			follow.position = new Vector3(15f, 0f, 15f);
			Make<DORTARENCamera>("EditCamera", c => {
				c.tag = "MainCamera";
				c.gameObject.AddComponent<Camera>();
				c.followTarget = follow;
				c.angle = new Vector3(90f, 0f, 0f);
				c.distance = 100f;
			});
			GameObject itemBox = new GameObject("ItemBoxCamera");
			// The item-box camera covers the bottom tenth of the screen.
			itemBox.AddComponent<Camera>().rect = new Rect(0f, 0f, 1f, 0.1f);
			GameObject play = new GameObject("PlayButton");
			// A GUITexture is placed in viewport coordinates, so this button covers the area
			// around (0.9, 0.9) of the screen, where the tap below lands.
			play.transform.position = new Vector3(0.9f, 0.9f, 0f);
			play.transform.localScale = new Vector3(0.1f, 0.1f, 1f);
			play.AddComponent<GUITexture>();
			play.AddComponent<JalviRex.UIHelpButton>();
			Make<EditLevel>("EditLevel", e => {
				e.cameraFollowTarget = follow;
				e.drawAreaHint = new GameObject("DrawArea").transform;
				e.floorCamera = itemBox;
				e.groundCamera = itemBox;
				e.floorList = new[] { floor };
				e.groundList = new[] { start };
				e.m_ButtonPlay = play;
			});
			EngineLoop.Run(2);
			// The saved floor and start were loaded: one of each.
			Assert.Equal(2, EditorItemsAt("Floor").Count + EditorItemsAt("Start").Count);

			// Floor drawn on (1,0) and (2,1), then Play.
			Drag(1, 0, 2, 0, 2, 1);
			Tap(new Vector2(0.9f * Screen.width, 0.9f * Screen.height));
			Assert.Equal("EditPlay", Application.loadedLevelName);

			Transform player = new GameObject("Player").transform;
			Make<EditPlayLevel>("EditPlayLevel", p => {
				p.m_mainPlayer = player;
				p.floorList = new[] { floor };
				p.groundList = new[] { start };
			});
			// One frame for EditPlayLevel to read the saved map.
			EngineLoop.Frame();
			List<Vector3> floors = EditorItemsAt("Floor");
			Assert.Equal(4, floors.Count);
			Assert.Contains(new Vector3(15f, 0f, 0f), floors);
			Assert.Contains(new Vector3(30f, 0f, 15f), floors);
			// The player is placed on the start cell (2,1) = (30, 0, 15), and the start marker
			// itself is not built.
			Assert.Equal(new Vector3(30f, 0f, 15f), player.position);
			Assert.Empty(EditorItemsAt("Start"));
		}
	}
}
