/*
 * Drives the extra-stage flow through broadcast events. Stage buttons made by ExtraStageButton
 * relay ActiveStageInfoExtra when clicked, stages are bought with MoneyMgr coins and played for
 * energy, and ConstructStage builds the puzzle in ConstructScene from level data kept in the save
 * slot. One test uploads a level copied by LevelLike under a fresh chapter name and follows it
 * from the menu mark through the download into the save. UIKit.Listen lists capture the UI
 * messages each step sends.
 */
using System.Collections;
using System.Collections.Generic;
using Telmeno;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>Extra stages: their lists and levels from the server or the bundle, bought with coins, built by ConstructStage.</summary>
	public class ExtraStageTests : GameTest
	{
		/// <summary>A stage button of the extra chapter's list panel, named after its stage.</summary>
		static StageButtonExtra ExtraStageButton(string stage)
		{
			GameObject locked = new GameObject("Locked");
			GameObject unlocked = new GameObject("Unlocked");
			// The two child objects show the locked or unlocked look, and NGUIToEvent turns a
			// click into ActiveStageInfoExtra.
			StageButtonExtra button = Make<StageButtonExtra>(stage, b =>
			{
				b.m_buttonLocked = locked;
				b.m_buttonUnlock = unlocked;
				b.gameObject.AddComponent<BoxCollider>();
				b.gameObject.AddComponent<NGUIToEvent>().eventOnNGUI = UIKit.Events(UIKit.Element("ActiveStageInfoExtra"));
			});
			// Both state objects hang under the button, so the button owns them.
			locked.transform.parent = unlocked.transform.parent = button.transform;
			return button;
		}

		/// <summary>The game class prefab the level data names, as the game's prefab holds it.</summary>
		static void AuthorGameClass()
		{
			GameObject game = UIKit.Prefab("Prefabs/Game/GridPuzzle/PuzzleGameF");
			game.tag = "PuzzleGame";
			// The check keeps a second PuzzleGameF off the prefab; m_blockerTag is given an empty
			// array rather than left unset.
			if (game.GetComponent<PuzzleGameF>() == null)
				game.AddComponent<PuzzleGameF>().m_blockerTag = new string[0];
		}

		[Fact]
		public void BundledStageIsBoughtWithCoinsThenPlayedForEnergyAndBuiltFromItsLevelData()
		{
			MenuScene.BootToMainMenu();
			EnergyManager.SetCurrEnergy(5);
			// The bundled list for "Extra01" holds five stages.
			ArrayList stages = SaveSlot.instance.GetData(SaveSlot.savetype.EXTRA_STAGES_IN_CHAPTER_LIST, "Extra01", 0) as ArrayList;
			Assert.Equal(5, stages.Count);
			// The first look at the extra stages (started with the bundled list) was the tutorial.
			EventManager.Broadcast("ExtraStageTutorialEnd");
			List<string> info = UIKit.Listen("LoadStageInfoExtra");
			List<string> price = UIKit.Listen("SetUnlockMoneyNeed");
			List<string> buyButton = UIKit.Listen("ShowExtraBuyButton");
			List<string> playButton = UIKit.Listen("ShowExtraPlayButton");
			List<string> notEnough = UIKit.Listen("DialogMoneyNotEnough");
			List<string> loads = UIKit.Listen("UIGameLoadLevel");
			StageButtonExtra button = ExtraStageButton("Extra01-01");
			EngineLoop.Frame();
			Assert.True(button.m_buttonLocked.activeSelf);
			Assert.False(button.m_buttonUnlock.activeSelf);

			EventManager.Broadcast("OnExtraChapterEnter", null, true, "Extra01");
			UICamera.Click(button.gameObject);
			Assert.Single(info);
			EventManager.Broadcast("StageInfoExtraStart");
			Assert.Equal(new[] { "True:100" }, price);
			Assert.Equal(new[] { "True:" }, buyButton);

			// 99 coins do not buy it; 100 do.
			MoneyMgr.Add("99");
			// With 99 coins against a price of 100, the buy shows DialogMoneyNotEnough and the
			// stage stays locked.
			EventManager.Broadcast("StageInfoExtra-Buy");
			Assert.Single(notEnough);
			Assert.True(button.m_buttonLocked.activeSelf);
			// 99 plus 51 makes 150; buying takes 100, leaving "50", and no second shortage dialog
			// appears.
			MoneyMgr.Add("51");
			EventManager.Broadcast("StageInfoExtra-Buy");
			Assert.Single(notEnough);
			Assert.Equal("50", MoneyMgr.Get());
			Assert.True(button.m_buttonUnlock.activeSelf);
			Assert.True(DialogSystem.AnyDialogExist());
			// Closing the purchase dialog shows the play button.
			EventManager.Broadcast("CloseDialogOK");
			Assert.Equal("True:", playButton[^1]);

			EventManager.Broadcast("StageInfoExtra-Play", null, true, string.Empty);
			// Playing spends all five energy, 5 to 0, loads ConstructScene and sets
			// extraStageFlag.
			Assert.Equal(0, EnergyManager.GetCurrEnergy());
			Assert.Equal(new[] { "True:ConstructScene" }, loads);
			Assert.True(GlobalValue.extraStageFlag);
			Assert.True(EngineLoop.RunUntil(() => Application.loadedLevelName == "ConstructScene", 10));

			// The construct scene builds the stage named by the play from its saved level data.
			AuthorGameClass();
			new GameObject("StageBuilder").AddComponent<ConstructStage>();
			// Broadcast returns true because ConstructStage handled the event.
			Assert.True(EventManager.Broadcast("ConstructSceneFromSaveSlot"));
			Assert.Equal(5, PuzzleGameF.Instance.m_mapWidth);
			Assert.Equal(5, PuzzleGameF.Instance.m_mapLength);
			// The level is a 5 by 5 grid, so 25 Ground_Normal tiles are built, and the arrow
			// counts come from its ArrowAmount.
			Assert.Equal(new[] { 2, 2, 2, 2, 1 }, PuzzleGameF.Instance.m_arrowAmount);
			Assert.Equal(25, System.Array.FindAll(Object.FindObjectsOfType(typeof(GameObject)), g => g.name.StartsWith("Ground_Normal")).Length);
			Assert.Equal(new Vector3(60f, 0f, 60f), GameObject.Find("Goal(Clone)").transform.position);
		}

		/// <summary>A level as the level editor uploads it, laid out like a bundled stage.</summary>
		static ConstructLevelInfo LevelLike(string bundledStage)
		{
			// The bundled stage's JSON is read from EXTRA_STAGE_LIST, its numbers are parsed from
			// strings, and its lists are kept as ArrayList.
			Dictionary<string, object> d = (Dictionary<string, object>)fastJSON.JSON.Instance.Parse(
				SaveSlot.instance.GetData(SaveSlot.savetype.EXTRA_STAGE_LIST, bundledStage, 0).ToString());
			ConstructLevelInfo info = new ConstructLevelInfo();
			info.GroundWidth = int.Parse(d["GroundWidth"].ToString());
			info.GroundHeight = int.Parse(d["GroundHeight"].ToString());
			info.Backgrounds = (ArrayList)d["Backgrounds"];
			info.BGM = d["BGM"].ToString();
			info.MainCamera = d["MainCamera"].ToString();
			info.GameClass = d["GameClass"].ToString();
			info.Dir = (ArrayList)d["Dir"];
			info.TileIndex = (ArrayList)d["TileIndex"];
			info.SpecialData = (ArrayList)d["SpecialData"];
			info.SlotStatus = (ArrayList)d["SlotStatus"];
			info.ArrowAmount = (ArrayList)d["ArrowAmount"];
			info.Others = (ArrayList)d["Others"];
			return info;
		}

		[Fact]
		public void ANewChapterOnTheServerIsMarkedOnTheMenuAndDownloadedOnce()
		{
			MenuScene.BootToMainMenu();
			EnergyManager.SetCurrEnergy(5);
			// Chapter_02 and EnteredExtraStage are set as unlocked before the menu check runs.
			SaveSlot.instance.SaveData(SaveSlot.savetype.UNLOCK, 1, "Chapter_02");
			SaveSlot.instance.SaveData(SaveSlot.savetype.UNLOCK, 1, "EnteredExtraStage");
			List<string> mark = UIKit.Listen("ShowExtraStageMark");
			List<string> complete = UIKit.Listen("GetLevelListComplete");
			List<string> loadingClosed = UIKit.Listen("DestroyExtraLoadingPanel");
			// A random six-character suffix gives each run a chapter name the server has not seen
			// before.
			string chapter = "Extra" + System.Guid.NewGuid().ToString("N").Substring(0, 6);
			// The "150" coin price and "2" difficulty come back later through the stage settings.
			ServerSessionMgr.UploadLevelData(LevelLike("Extra01-02"), chapter, chapter + "-01", "150", "2");
			EngineLoop.Run(3);

			// The title screen asks the server whether a chapter is new to this player.
			MenuScene.Menu();
			EngineLoop.Run(3);
			EventManager.Broadcast("CheckMenuItemUnlock");
			// The menu mark shows because the chapter is new to this player.
			Assert.Equal(new[] { "True:" }, mark);

			// Its page downloads the chapter's list and levels into the save.
			EventManager.Broadcast("GoExtraStagePage");
			EventManager.Broadcast("ExtraDownloadStart");
			Assert.True(EngineLoop.RunUntil(() => complete.Count > 0, 60));
			IDictionary stage = SaveSlot.instance.GetStageSetting(chapter, chapter + "-01");
			Assert.Equal("150", stage["coin"].ToString());
			Assert.Equal("2", stage["difficult"].ToString());
			IDictionary level = (IDictionary)fastJSON.JSON.Instance.Parse(SaveSlot.instance.GetData(SaveSlot.savetype.EXTRA_STAGE_LIST, chapter + "-01", 0).ToString());
			Assert.Equal("5", level["GroundWidth"].ToString());
			// Entry 12 of Others is a hole, copied over from Extra01-02's data.
			Assert.Equal("Puzzle/Ground_Hole", ((IList)level["Others"])[12].ToString());
			Assert.Equal(chapter, SaveSlot.instance.FindExtraStageInChapter(chapter + "-01"));
			EventManager.Broadcast("CheckMenuItemUnlock");
			// Once downloaded, the chapter is no longer new and the mark is hidden.
			Assert.Equal("False:", mark[^1]);

			// Asked again, the server has nothing newer: the loading panel closes with the update note.
			int closed = loadingClosed.Count;
			Assert.False(DialogSystem.AnyDialogExist());
			EventManager.Broadcast("ExtraDownloadBegin");
			Assert.True(EngineLoop.RunUntil(() => loadingClosed.Count > closed, 10));
			// The repeat fetch fires no second GetLevelListComplete; it closes the loading panel
			// and opens the update note dialog instead.
			Assert.Single(complete);
			Assert.True(DialogSystem.AnyDialogExist());
		}

		[Fact]
		public void NoStageStartsDuringTheTutorialWithoutFiveEnergyOrUnderADialogAndABoughtStageCostsNoMoreCoins()
		{
			MenuScene.BootToMainMenu();
			// Four energy is one short of the five a play costs.
			EnergyManager.SetCurrEnergy(4);
			SaveSlot.instance.SaveData(SaveSlot.savetype.UNLOCK, 1, "Extra01-02");
			MoneyMgr.Add("500");
			List<string> info = UIKit.Listen("LoadStageInfoExtra");
			List<string> noLife = UIKit.Listen("LoadNoLifeWithoutBook");
			List<string> loads = UIKit.Listen("UIGameLoadLevel");
			StageButtonExtra button = ExtraStageButton("Extra01-02");
			EngineLoop.Frame();
			Assert.True(button.m_buttonUnlock.activeSelf);
			EventManager.Broadcast("OnExtraChapterEnter", null, true, "Extra01");

			// The first download of the list started the tutorial, which takes the buttons until it ends.
			UICamera.Click(button.gameObject);
			// The click is ignored while the tutorial holds the buttons.
			Assert.Empty(info);
			EventManager.Broadcast("ExtraStageTutorialEnd");
			UICamera.Click(button.gameObject);
			Assert.Single(info);

			EventManager.Broadcast("StageInfoExtra-Buy");
			// Extra01-02 is already unlocked, so a buy keeps all 500 coins.
			Assert.Equal("500", MoneyMgr.Get());

			EventManager.Broadcast("StageInfoExtra-Play", null, true, string.Empty);
			// With four energy the play is refused with the no-life panel, and nothing is spent.
			Assert.Single(noLife);
			Assert.Equal(4, EnergyManager.GetCurrEnergy());

			EnergyManager.SetCurrEnergy(5);
			DialogSystem.RequestDialog("DialogOK", "note", string.Empty, string.Empty);
			EventManager.Broadcast("StageInfoExtra-Play", null, true, string.Empty);
			// An open dialog blocks the play entirely, so no level load is sent.
			Assert.Empty(loads);
			EventManager.Broadcast("CloseDialogOK");
			EventManager.Broadcast("StageInfoExtra-Play", null, true, string.Empty);
			Assert.Equal(new[] { "True:ConstructScene" }, loads);
			Assert.Equal("Extra01-02", GlobalValue.currExtraStage);
			// The stage now plays, spending 5 energy to 0, and records which extra stage was
			// chosen.
			Assert.Equal(0, EnergyManager.GetCurrEnergy());
		}
	}
}
