using System.Collections.Generic;
using Telmeno;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// Random stages: RandomStage builds a PuzzleGameF stage from a row of the RandomLevelInfoManager
	/// table, and A_Star finds paths over a stage's grid.
	/// </summary>
	public class RandomStageTests : GameTest
	{
		/// <summary>The prefabs the table's rows name, as the game's prefabs hold them.</summary>
		static void AuthorRandomPrefabs()
		{
			foreach (RandomLevelInfo info in RandomLevelInfoManager.instance.RandomLevelInfoList.Values) {
				GameObject gretel = UIKit.Prefab(info.Player);
				if (gretel.GetComponent<MotionPlayer>() == null) {
					MotionPlayer player = gretel.AddComponent<MotionPlayer>();
					player.m_animClip = new MotionPlayer.MyAnimClip();
					player.m_effectList = new MotionPlayer.EffectList();
				}
				GameObject game = UIKit.Prefab(info.GameClass);
				if (game.GetComponent<PuzzleGameF>() == null)
					game.AddComponent<PuzzleGameF>().m_blockerTag = new string[0];
				UIKit.Prefab(info.Tile).tag = "PuzzleGround";
			}
		}

		static int Count(GridSystemTypes.SLOT_STATUS status)
		{
			int n = 0;
			foreach (GridSystemTypes.SLOT_STATUS s in RandomStage.GridArray)
				if (s == status) n++;
			return n;
		}

		[Fact]
		public void StoreConnectBuildsOneRandomStageFromTheTable()
		{
			RandomLevelInfoManager.instance = (RandomLevelInfoManager)UIKit.Csv("RandomLevelInfoManager");
			Assert.Equal(2, RandomLevelInfoManager.instance.RandomLevelInfoList.Count);
			AuthorRandomPrefabs();
			new GameObject("RandomStage").AddComponent<RandomStage>();

			EventManager.Broadcast("PurchaseManagerConnectToStore");
			EventManager.Broadcast("PurchaseManagerConnectToStore");

			int w = RandomStage.iGridWidth, h = RandomStage.iGridHeight;
			RandomLevelInfo row = null;
			foreach (RandomLevelInfo info in RandomLevelInfoManager.instance.RandomLevelInfoList.Values)
				if (info.GroundWidth == w && info.GroundHeight == h) row = info;
			Assert.NotNull(row);
			Assert.Equal(w, PuzzleGameF.Instance.m_mapWidth);
			Assert.Equal(h, PuzzleGameF.Instance.m_mapLength);
			Assert.Single(Object.FindObjectsOfType(typeof(MotionPlayer)));

			// One goal, the row's stars, and a floor tile on every cell but the holes.
			Assert.Equal(1, Count(GridSystemTypes.SLOT_STATUS.GOAL));
			Assert.Equal(row.numStars, Count(GridSystemTypes.SLOT_STATUS.STAR));
			Assert.True(Count(GridSystemTypes.SLOT_STATUS.NOT_WALKABLE) <= row.MaxNumHoles);
			Assert.Equal(w * h - Count(GridSystemTypes.SLOT_STATUS.NOT_WALKABLE), GameObject.FindGameObjectsWithTag("PuzzleGround").Length);

			// The player stands on the grid facing a cell that has floor.
			Vector3 ahead = RandomStage.startPos;
			int x = (int)ahead.x / RandomStage.iGridSize, z = (int)ahead.z / RandomStage.iGridSize;
			Assert.InRange(x, 0, w - 1);
			Assert.InRange(z, 0, h - 1);
			Assert.NotEqual(GridSystemTypes.SLOT_STATUS.NOT_WALKABLE, RandomStage.GridArray[x, z]);
		}

		[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public void EachRandomLevelFromTheServerBuildsARandomSceneAndAFailedOneNothing(bool useEmulator)
		{
			using (LocalGameServer server = useEmulator ? null : new LocalGameServer())
			{
				ServerSessionTests.BootSession(useEmulator);
				Assert.True(EngineLoop.RunUntil(() => ServerSessionMgr.GetCurrState() == ServerSessionMgr.ServerSessionState.PLAYING, 600));
				RandomLevelInfoManager.instance = (RandomLevelInfoManager)UIKit.Csv("RandomLevelInfoManager");
				AuthorRandomPrefabs();
				List<string> levels = UIKit.Listen("CreateSceneFromMessage");
				RandomStage stage = null;
				for (int i = 1; i <= 2; i++) {
					RandomStage last = stage;
					ServerSessionMgr.GetRandomLevel();
					// The reply loads the RandomScene; its RandomStage, made as the scene holds it, builds the reply's level.
					Assert.True(EngineLoop.RunUntil(() => Application.loadedLevelName == "RandomScene" && last == null, 600));
					stage = new GameObject("RandomStage").AddComponent<RandomStage>();
					Assert.True(EngineLoop.RunUntil(() => PuzzleGameF.Instance != null, 60));
					Assert.Equal(i, levels.Count);
					Assert.Equal(RandomStage.iGridWidth, PuzzleGameF.Instance.m_mapWidth);
				}

				// With no rows in the table the server's reply fails: no scene loads and nothing is built.
				RandomLevelInfoManager.instance.RandomLevelInfoList.Clear();
				ServerSessionMgr.GetRandomLevel();
				EngineLoop.Run(60);
				Assert.True(stage != null);
				Assert.Equal(2, levels.Count);
			}
		}

		[Fact]
		public void AStarGoesAroundAWallToTheGoal()
		{
			// A 5x5 grid with a wall at x = 2 open only at the top row, and the goal at (4,0).
			GridSystemTypes.SLOT_STATUS[,] grid = new GridSystemTypes.SLOT_STATUS[5, 5];
			for (int z = 0; z < 4; z++)
				grid[2, z] = GridSystemTypes.SLOT_STATUS.NOT_WALKABLE;
			grid[4, 0] = GridSystemTypes.SLOT_STATUS.GOAL;
			A_Star astar = new A_Star();
			astar.Init(5, 5, 15f, grid);

			List<Position> path = astar.aStar(0f, 0f, 60f, 0f);

			// Goal first, start left out, one orthogonal step at a time, never on the wall.
			Assert.Equal(12, path.Count);
			Assert.Equal(60f, path[0].x);
			Assert.Equal(0f, path[0].y);
			Vector2 prev = new Vector2(0f, 0f);
			for (int i = path.Count - 1; i >= 0; i--) {
				Vector2 p = new Vector2(path[i].x, path[i].y);
				Assert.Equal(15f, Mathf.Abs(p.x - prev.x) + Mathf.Abs(p.y - prev.y));
				Assert.NotEqual(GridSystemTypes.SLOT_STATUS.NOT_WALKABLE, grid[(int)p.x / 15, (int)p.y / 15]);
				prev = p;
			}
			Assert.Contains(path, p => p.x == 30f && p.y == 60f);

			// With every way blocked, no path reaches the goal: the walk stops short of it.
			grid[2, 4] = GridSystemTypes.SLOT_STATUS.NOT_WALKABLE;
			astar.Init(5, 5, 15f, grid);
			path = astar.aStar(0f, 0f, 60f, 0f);
			Assert.DoesNotContain(path, p => p.x == 60f && p.y == 0f);
		}
	}
}
