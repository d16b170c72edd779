using System;
using System.Collections.Generic;
using System.Text;
using Telmeno;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// The energy farm: plants picked with a finger give energy, seeds dragged from the energy book
	/// take the unlocked empty cells, wild plants grow while the farm is left alone, and the book
	/// disables the plants above the player's level.
	/// </summary>
	public class FarmTests : GameTest
	{
		const float GridSize = 15f;
		const float GroundHeight = 4f;

		Camera m_camera;

		public FarmTests()
		{
			MenuScene.BootToMainMenu();
			// Level 6: farm cells 1 to 4 are open, that is (0,0), (1,0), (0,1) and (1,1).
			SaveSlot.instance.SaveData(SaveSlot.savetype.TOTAL_HIGH_SCORE, 7500);
		}

		static Vector3 CellCentre(int x, int y)
		{
			return new Vector3(-1.5f * GridSize + x * GridSize, GroundHeight, -1f * GridSize + y * GridSize);
		}

		/// <summary>A saved farm as FarmSystem writes it, one "id;plantTime;" pair per cell in x-major order.</summary>
		static void SaveFarm(DateTime lastWildGrowth, params object[] cellIdAndPlantTime)
		{
			StringBuilder data = new StringBuilder("4;3;" + lastWildGrowth + ";");
			for (int x = 0; x < 4; x++)
			{
				for (int y = 0; y < 3; y++)
				{
					int id = -1;
					DateTime planted = new DateTime();
					for (int i = 0; i < cellIdAndPlantTime.Length; i += 4)
					{
						if ((int)cellIdAndPlantTime[i] == x && (int)cellIdAndPlantTime[i + 1] == y)
						{
							id = (int)cellIdAndPlantTime[i + 2];
							planted = (DateTime)cellIdAndPlantTime[i + 3];
						}
					}
					data.Append(id + ";" + planted + ";");
				}
			}
			SaveSlot.instance.SaveData(SaveSlot.savetype.FARM_MAP, data.ToString());
		}

		static string SavedCell(int x, int y)
		{
			return ((string)SaveSlot.instance.GetData(SaveSlot.savetype.FARM_MAP)).Split(';')[3 + 2 * (x * 3 + y)];
		}

		static GameObject Prefab(string name)
		{
			return UIKit.Prefab("Prefabs/Farm/" + name);
		}

		/// <summary>The farm scene: a camera over the field, the UI camera, and FarmSystem with its plants.</summary>
		FarmSystem Farm()
		{
			m_camera = new GameObject("FarmCamera", typeof(Camera)).GetComponent<Camera>();
			m_camera.tag = "MainCamera";
			m_camera.transform.position = new Vector3(0f, 100f, 0f);
			m_camera.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
			new GameObject("UICamera", typeof(Camera)).tag = "UICamera";

			return Make<FarmSystem>("FarmSystem", f =>
			{
				f.m_groundPrefab = Prefab("Ground");
				f.m_effectGrowUp = Prefab("EffectGrowUp");
				f.m_effectPickup = Prefab("EffectPickup");
				f.m_plantTimerObj = new GameObject("PlantTimer");
				f.m_plantData = new[]
				{
					new PlantData { prefabObj = Prefab("WildPlant"), plantTaketime = 0, energyAmount = 1 },
					new PlantData { prefabObj = Prefab("Plant1"), plantTaketime = 60, energyAmount = 2 },
					new PlantData { prefabObj = Prefab("Plant2"), plantTaketime = 3600, energyAmount = 5 },
					new PlantData { prefabObj = Prefab("Plant3"), plantTaketime = 7200, energyAmount = 8 },
					new PlantData { prefabObj = Prefab("Plant4"), plantTaketime = 10800, energyAmount = 10 },
					new PlantData { prefabObj = Prefab("Plant5"), plantTaketime = 14400, energyAmount = 12 },
				};
			});
		}

		void Finger(int x, int y, TouchPhase phase = TouchPhase.Moved)
		{
			Vector3 screen = m_camera.WorldToScreenPoint(CellCentre(x, y));
			Finger(phase, screen);
		}

		static void LiftFinger()
		{
			Input.SetTouches();
			EngineLoop.Run(3);
		}

		[Fact]
		public void ANewAccountsFirstVisitPlantsSeedsAndDisablesLockedPlants()
		{
			Farm();
			EngineLoop.Frame();
			Finger(TouchPhase.Began, new Vector2(10f, 10f));
			EventManager.Broadcast("OnPlantDrag", null, true, "1");
			Finger(0, 0);
			Finger(1, 0);
			LiftFinger();
			Assert.Equal("1", SavedCell(0, 0));
			Assert.Equal("1", SavedCell(1, 0));

			List<string> disabled = UIKit.Listen("DisablePlant5");
			EventManager.Broadcast("EnergyBookPanelStart", null, true, string.Empty);
			Assert.Single(disabled);
		}

		[Fact]
		public void PickingARipePlantGivesItsEnergyAndAnUnripeOneShowsItsTimeLeft()
		{
			DateTime now = DateTime.Now;
			SaveFarm(now, 0, 0, 1, now.AddHours(-2), 1, 0, 2, now.AddSeconds(-600));
			Farm();
			EngineLoop.Frame();
			int energy = EnergyManager.GetCurrEnergy();

			List<string> energyAnim = UIKit.Listen("SetEnergyAddAnim");
			List<string> timer = UIKit.Listen("SetPlantTimerLabel");
			Finger(0, 0, TouchPhase.Began);
			Assert.Equal(energy + 2, EnergyManager.GetCurrEnergy());
			Assert.Equal(new[] { "True:2" }, energyAnim);
			Assert.Equal("-1", SavedCell(0, 0));

			// Sliding on over the unripe plant picks nothing and shows its time left.
			Finger(1, 0);
			Assert.Equal(energy + 2, EnergyManager.GetCurrEnergy());
			Assert.Equal("2", SavedCell(1, 0));
			Assert.Matches("^True:(50m 00|49m 59)", timer[^1]);
			LiftFinger();
		}

		[Fact]
		public void ADraggedSeedTakesOnlyUnlockedEmptyCells()
		{
			DateTime now = DateTime.Now;
			SaveFarm(now, 1, 0, 2, now.AddSeconds(-600));
			Farm();
			EngineLoop.Frame();

			// The finger presses the seed in the energy book, off the field, and drags it over.
			Finger(TouchPhase.Began, new Vector2(10f, 10f));
			EventManager.Broadcast("OnPlantDrag", null, true, "1");
			Finger(0, 0);
			Finger(1, 0);
			Finger(2, 0);
			Finger(0, 1);
			LiftFinger();

			Assert.Equal("1", SavedCell(0, 0));
			Assert.Equal("2", SavedCell(1, 0));
			Assert.Equal("-2", SavedCell(2, 0));
			Assert.Equal("1", SavedCell(0, 1));
			Assert.Equal("-1", SavedCell(1, 1));

			// The drag is over: touching an empty cell plants nothing more.
			Finger(1, 1, TouchPhase.Began);
			LiftFinger();
			Assert.Equal("-1", SavedCell(1, 1));
		}

		[Fact]
		public void LeftAloneTheFarmGrowsWildPlantsOnEmptyUnlockedCells()
		{
			DateTime now = DateTime.Now;
			SaveFarm(now.AddSeconds(-700), 1, 0, 2, now.AddSeconds(-600));
			Farm();
			EngineLoop.Frame();

			// 700 s at one wild plant per 300 s: two of the three empty open cells.
			string[] cells = { SavedCell(0, 0), SavedCell(0, 1), SavedCell(1, 1) };
			Assert.Equal(2, Array.FindAll(cells, c => c == "0").Length);
			Assert.Single(Array.FindAll(cells, c => c == "-1"));
			Assert.Equal("2", SavedCell(1, 0));
			Assert.Equal("-2", SavedCell(3, 2));

			// Wild plants are ripe at once.
			int energy = EnergyManager.GetCurrEnergy();
			int x = cells[0] == "0" ? 0 : 1;
			int y = cells[0] == "0" ? 0 : 1;
			Finger(x, y, TouchPhase.Began);
			LiftFinger();
			Assert.Equal(energy + 1, EnergyManager.GetCurrEnergy());
		}

		[Fact]
		public void TheEnergyBookDisablesPlantsAboveThePlayersLevel()
		{
			SaveFarm(DateTime.Now);
			Farm();
			EngineLoop.Frame();
			List<string>[] disabled = new List<string>[5];
			for (int i = 0; i < 5; i++)
				disabled[i] = UIKit.Listen("DisablePlant" + (i + 1));
			EventManager.Broadcast("EnergyBookPanelStart", null, true, string.Empty);
			// Level 6 has plants 1 to 4 (unlock levels 0, 2, 4, 6); plant 5 needs level 8.
			for (int i = 0; i < 4; i++)
				Assert.Empty(disabled[i]);
			Assert.Single(disabled[4]);
		}
	}
}
