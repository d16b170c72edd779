/*
 * Tests for the flappy mini-game. MakeScene loads the "Flappy" level and builds the scroller with
 * its ground, background and wall prefabs and a Player-tagged owl, then runs two frames. The first
 * test follows one round: a tap starts the walls, a wall hit stops it, and another tap reloads the
 * level. The second test runs long enough for walls and tiles to scroll off the left and checks
 * that they come back ahead.
 */
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class FlappyTests : GameTest
	{
		FlappyGame m_game;
		FlappyOwl m_owl;

		/// <summary>The mini-game's scene: the scroller with its three prefabs and the flyer tagged Player.</summary>
		void MakeScene()
		{
			Application.LoadLevel("Flappy");
			EngineLoop.Frame();
			GameObject wall = UIKit.Prefab("FlappyWallPrefab");
			// The trigger collider and FlappyWall on the prefab let Walls() find every spawned
			// copy and let the test send one of them OnTriggerEnter.
			wall.AddComponent<BoxCollider>().isTrigger = true;
			wall.AddComponent<FlappyWall>();
			m_game = Make<FlappyGame>("FlappyGame", g =>
			{
				g.m_prefabGround = UIKit.Prefab("FlappyGroundPrefab");
				g.m_distanceGround = 10f;
				g.m_prefabBackground = UIKit.Prefab("FlappyBackgroundPrefab");
				g.m_distanceBackground = 20f;
				g.m_prefabWall = wall;
				g.m_wallRangeY = new Vector2(-3f, 3f);
				g.m_moveSpeed = 15f;
			});
			m_owl = Make<FlappyOwl>("Owl", o =>
			{
				o.tag = "Player";
				o.gameObject.AddComponent<BoxCollider>();
				o.m_speedLerp = new Vector2(-10f, 10f);
				o.m_rotateLerp = new Vector2(60f, -30f);
			});
			EngineLoop.Run(2);
		}

		static Transform[] Walls()
		{
			Object[] found = Object.FindObjectsOfType(typeof(FlappyWall));
			return System.Array.ConvertAll(found, w => ((FlappyWall)w).transform);
		}

		[Fact]
		public void FirstTapStartsTheWallsAndAWallHitStopsTheRoundUntilATapReloadsIt()
		{
			MakeScene();
			EngineLoop.Run(10);
			Assert.Equal(0f, m_owl.transform.position.y);
			Assert.Empty(Walls());

			Tap(new Vector2(100f, 100f));
			Transform[] walls = Walls();
			Assert.Equal(4, walls.Length);
			Assert.True(m_owl.transform.position.y > 0f);
			float firstX = walls[0].position.x;
			EngineLoop.Run(3);
			// At 15 units a second, three frames move the first wall 45 × Step to the left,
			// checked to three decimal places.
			Assert.Equal(firstX - 3 * 15f * EngineLoop.Step, walls[0].position.x, 3);

			// A second tap flaps again but starts no second set of walls.
			EngineLoop.Run(20);
			Tap(new Vector2(100f, 100f));
			Assert.Equal(4, Walls().Length);

			// The hit is made by sending the trigger message straight to the wall, not through the
			// physics.
			walls[1].SendMessage("OnTriggerEnter", m_owl.collider);
			float wallX = walls[1].position.x;
			float owlY = m_owl.transform.position.y;
			EngineLoop.Run(60);
			Assert.Equal(wallX, walls[1].position.x);
			Assert.True(m_owl.transform.position.y < owlY);

			Tap(new Vector2(100f, 100f));
			// m_game compares equal to null because the reload destroyed it.
			Assert.True(m_game == null);
			Assert.Equal("Flappy", Application.loadedLevelName);
		}

		/// <summary>The x of each copy of the prefab in the scene, in order.</summary>
		static float[] TileXs(GameObject prefab)
		{
			System.Collections.Generic.List<float> xs = new System.Collections.Generic.List<float>();
			foreach (Object o in Object.FindObjectsOfType(typeof(Transform)))
				if (((Transform)o).name == prefab.name + "(Clone)") xs.Add(((Transform)o).position.x);
			xs.Sort();
			return xs.ToArray();
		}

		[Fact]
		public void WallsThatScrollOffComeBackAheadKeepingTheirSpacingAndHeight()
		{
			MakeScene();
			Tap(new Vector2(100f, 100f));
			Transform[] walls = Walls();
			float[] heights = System.Array.ConvertAll(walls, w => w.position.y);

			EngineLoop.Run(280);
			float[] xs = System.Array.ConvertAll(walls, w => w.position.x);
			System.Array.Sort(xs);
			// No wall is left behind past x = -50.
			Assert.True(xs[0] >= -50f);
			for (int i = 1; i < xs.Length; i++)
				Assert.Equal(25f, xs[i] - xs[i - 1], 2);
			Assert.Equal(heights, System.Array.ConvertAll(walls, w => w.position.y));

			// The three ground and background tiles wrap round too, still side by side.
			foreach (var (prefab, width) in new[] { (m_game.m_prefabGround, 10f), (m_game.m_prefabBackground, 20f) })
			{
				float[] tiles = TileXs(prefab);
				Assert.Equal(3, tiles.Length);
				// The leftmost tile is never more than one tile width past zero, so each tile was
				// moved ahead before falling farther behind.
				Assert.True(tiles[0] >= -width);
				Assert.Equal(width, tiles[1] - tiles[0], 2);
				Assert.Equal(width, tiles[2] - tiles[1], 2);
			}
		}
	}
}
