/*
 * Exercises the in-stage element tutorial list and the main menu's energy and extra-stage
 * tutorials. ElementList builds the icon prefab, tutorial button and dialog background, and hands
 * the two sprites back so the first test can read colours and sizes. The menu tests boot the main
 * menu, set energy or read money, and drive the tutorials by broadcasting events. Scene reloads
 * stand in for leaving the game.
 */
using System.Collections.Generic;
using Telmeno;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class TutorialTests : GameTest
	{
		/// <summary>
		/// Only two elements have a definer. The first test expects any other element to get the
		/// TutorialIcon sprite.
		/// </summary>
		static ElementTutorialManager ElementList(out UISprite button, out UISprite dialog)
		{
			GameObject iconPrefab = UIKit.Prefab("Prefabs/UI/ElementIcon");
			iconPrefab.AddComponent<UISprite>().SetDimensions(24, 24);
			iconPrefab.AddComponent<BoxCollider>();
			iconPrefab.AddComponent<ElementTutorialButton>();
			UISprite b = new GameObject("TutorialButton").AddComponent<UISprite>();
			UISprite d = new GameObject("ElementDialog").AddComponent<UISprite>();
			button = b;
			dialog = d;
			return Make<ElementTutorialManager>("ElementTutorial", m =>
			{
				m.m_prefabElementIcon = iconPrefab;
				m.m_tutorialButtonObject = b.gameObject;
				m.m_dialogBackground = d;
				m.m_iconDefiner = new[]
				{
					new ElementTutorialManager.IconDefiner { elementName = "EnemyWolf", spriteName = "Icon_Wolf", panelEvent = "LoadWolfTutorialPanel" },
					new ElementTutorialManager.IconDefiner { elementName = "OnceArrow", spriteName = "Icon_OnceArrow", panelEvent = "LoadOnceArrowTutorialPanel" },
				};
			});
		}

		[Fact]
		public void StageElementsFillTheTutorialListWhoseIconsOpenTheirPanels()
		{
			ElementList(out UISprite button, out UISprite dialog);
			List<string> ready = UIKit.Listen("ElementListReady");
			List<string> wolfPanel = UIKit.Listen("LoadWolfTutorialPanel");
			// The button stays gray until an element is added. ElementListReady is sent on the
			// first frame, and opening an empty list returns false and leaves the dialog hidden.
			Assert.Equal(Color.gray, button.color);
			EngineLoop.Frame();
			Assert.Single(ready);
			Assert.False(dialog.gameObject.activeSelf);
			Assert.False(EventManager.Broadcast("ElementTutorialOpen", null, true, string.Empty));

			// Four adds make three icons. The repeated EnemyWolf adds nothing, and MushroomItem
			// gets the fallback icon.
			foreach (string element in new[] { "EnemyWolf", "OnceArrow", "EnemyWolf", "MushroomItem" })
				EventManager.Broadcast("AddElementTutorial", null, true, element);
			Assert.Equal(Color.white, button.color);

			Assert.True(EventManager.Broadcast("ElementTutorialOpen", null, true, string.Empty));
			Assert.True(dialog.gameObject.activeSelf);
			Assert.Equal(3, dialog.transform.childCount);
			// The width is 20 plus 30 per icon, so three icons give 110. One row gives a height of
			// 50. The third icon sits at x 70 + 2 * 30 = 130, y -70.
			Assert.Equal(20 + 3 * 30, dialog.width);
			Assert.Equal(20 + 30, dialog.height);
			List<string> sprites = new List<string>();
			foreach (Transform icon in dialog.transform)
				sprites.Add(icon.GetComponent<UISprite>().spriteName);
			Assert.Equal(new[] { "Icon_Wolf", "Icon_OnceArrow", "TutorialIcon" }, sprites);
			Transform third = dialog.transform.GetChild(2);
			Assert.Equal(new Vector3(70 + 2 * 30, -70, 0), third.localPosition);

			// Clicking an icon broadcasts that icon's panelEvent.
			UICamera.Click(dialog.transform.GetChild(0).gameObject);
			Assert.Single(wolfPanel);

			// Pressing the tutorial button again closes the list; the next stage starts it empty.
			EventManager.Broadcast("ElementTutorialOpen", null, true, string.Empty);
			Assert.False(dialog.gameObject.activeSelf);
			// GamePlayGo empties the list after a frame and turns the button gray again.
			EventManager.Broadcast("GamePlayGo", null, true, string.Empty);
			EngineLoop.Frame();
			Assert.Equal(0, dialog.transform.childCount);
			Assert.Equal(Color.gray, button.color);
			Assert.False(EventManager.Broadcast("ElementTutorialOpen", null, true, string.Empty));
		}

		[Fact]
		public void LowEnergyOnTheChapterScreenStartsTheEnergyTutorialUntilItIsFinished()
		{
			MenuScene.BootToMainMenu();
			EnergyManager.SetCurrEnergy(3);
			List<string> step1 = UIKit.Listen("StartEnergyTutorial1");
			List<string> step2 = UIKit.Listen("StartEnergyTutorial2");
			List<string> locker = UIKit.Listen("MainMenuLocker");
			MenuScene.Menu();
			EngineLoop.Frame();
			// Low energy alone does nothing on the main menu; the chapter screen is needed.
			Assert.Empty(step1);

			// On the chapter screen with 3 energy, step 1 starts within 20 frames. The main menu
			// is locked, and EnergyTutorialStart is saved as 1.
			EventManager.Broadcast("GoChapterScreen");
			EngineLoop.Run(20);
			Assert.Single(step1);
			Assert.True(MainMenuSystem.m_isEnergyTutorial);
			Assert.Contains("True:", locker);
			Assert.Equal(1, System.Convert.ToInt32(SaveSlot.instance.GetData(SaveSlot.savetype.UNLOCK, "EnergyTutorialStart", 0)));

			// Recovery adds 10, taking energy from 3 to 13, and starts step 2.
			EventManager.Broadcast("TutorialRecoverEnergy");
			Assert.Equal(13, EnergyManager.GetCurrEnergy());
			Assert.Single(step2);

			// Ending the tutorial unlocks the menu and saves EnergyTutorial as 1. Later, with
			// energy at 1, step 1 is not sent again.
			EventManager.Broadcast("EnergyTutorialEnd");
			Assert.False(MainMenuSystem.m_isEnergyTutorial);
			Assert.Equal("False:", locker[^1]);
			Assert.Equal(1, System.Convert.ToInt32(SaveSlot.instance.GetData(SaveSlot.savetype.UNLOCK, "EnergyTutorial", 0)));

			// Finished, it does not come back even with little energy.
			EnergyManager.SetCurrEnergy(1);
			EventManager.Broadcast("GoTitleScreen");
			EngineLoop.Run(20);
			EventManager.Broadcast("GoChapterScreen");
			EngineLoop.Run(20);
			Assert.Single(step1);
		}

		[Fact]
		public void EnergyTutorialLeftHalfWayStartsAgainFromNoEnergy()
		{
			MenuScene.BootToMainMenu();
			EnergyManager.SetCurrEnergy(20);
			// A start saved without an end restarts step 1 even with 20 energy, and energy is set
			// to 0.
			SaveSlot.instance.SaveData(SaveSlot.savetype.UNLOCK, 1, "EnergyTutorialStart");
			List<string> step1 = UIKit.Listen("StartEnergyTutorial1");
			MenuScene.Menu();
			EngineLoop.Frame();

			EventManager.Broadcast("GoChapterScreen");
			EngineLoop.Run(20);
			Assert.Single(step1);
			Assert.Equal(0, EnergyManager.GetCurrEnergy());
		}

		[Fact]
		public void ExtraStageTutorialCoinsAreGivenOnceAndTakenBackIfItWasNotFinished()
		{
			MenuScene.BootToMainMenu();
			EnergyManager.SetCurrEnergy(20);
			MenuScene.Menu();
			EngineLoop.Frame();
			string before = MoneyMgr.Get();

			EventManager.Broadcast("ExtraStageTutorialStart");
			Assert.True(MainMenuSystem.m_isExtraStageTutorial);
			EventManager.Broadcast("ExtraTutorialGetCoin");
			// The second call adds nothing. The 200 coins come from one call, as the single call
			// after the reload shows.
			EventManager.Broadcast("ExtraTutorialGetCoin");
			Assert.Equal((int.Parse(before) + 200).ToString(), MoneyMgr.Get());

			// The game is left before the tutorial ends: the next main menu takes the coins back.
			Application.LoadLevel("MainMenu");
			EngineLoop.Frame();
			MenuScene.Menu();
			EngineLoop.Frame();
			Assert.Equal(before, MoneyMgr.Get());

			EventManager.Broadcast("ExtraTutorialGetCoin");
			EventManager.Broadcast("ExtraStageTutorialEnd");
			Assert.False(MainMenuSystem.m_isExtraStageTutorial);
			// Once the tutorial has ended, the reload keeps the coins.
			Application.LoadLevel("MainMenu");
			EngineLoop.Frame();
			MenuScene.Menu();
			EngineLoop.Frame();
			Assert.Equal((int.Parse(before) + 200).ToString(), MoneyMgr.Get());
		}
	}
}
