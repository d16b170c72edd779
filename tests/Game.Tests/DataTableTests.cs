/*
 * Checks that booting passes from pre-download into init and fills every data table. It also
 * checks that one table that fails to parse leaves init unfinished while the other tables still
 * load. LoadedTables.Loaded is the wait condition shared with the download tests.
 */
using System.IO;
using System.IO.Compression;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>The tables InitStage fills.</summary>
	static class LoadedTables
	{
		/// <summary>InitStage loads the CSV tables, then the JSON ones, in one go; ChapterList comes last but one.</summary>
		public static bool Loaded()
		{
			// LevelInfoManager is not part of this check, so the failing-table test can wait on it
			// even though that table never loads.
			return StageManager.instance.getNowStageType() == StageType.STAGE_INIT
				&& RandomLevelInfoManager.instance != null && ChapterListMgr.instance != null;
		}
	}

	public class DataTableTests : GameTest
	{
		[Fact]
		public void StageEntryLoadsEveryTableThroughPreDownloadAndInit()
		{
			Boot.CreateBootScene();

			EngineLoop.Frame();
			// A single frame is enough to pass through pre-download into init.
			Assert.Equal(StageType.STAGE_INIT, StageManager.instance.getNowStageType());
			Assert.Equal(StageType.STAGE_PREDOWNLOAD, StageManager.instance.getPreviousStageType());
			Assert.True(EngineLoop.RunUntil(() => LoadedTables.Loaded() && LevelInfoManager.instance != null, 30));

			Assert.True(InitStage.IsAllFinished());
			Assert.Equal(3, LevelInfoManager.instance.GetPlayEnergy("Stage01-01"));
			Assert.Equal(4, LevelInfoManager.instance.GetPlayEnergy("Stage02-01"));
			Assert.Equal(3, LevelInfoManager.instance.GetRetryEnergy("Stage02-01"));
			// A stage that is not in the table gives -1.
			Assert.Equal(-1, LevelInfoManager.instance.GetPlayEnergy("Stage09-09"));
			Assert.Equal(5, LevelInfoManager.instance.GetChapterInfo("Chapter_01").stageList.Count);
			Assert.NotNull(AvatarItemManager.instance);
			Assert.NotNull(AvatarSuitManager.instance);
			Assert.NotNull(EXPInfoManager.instance.GetEXPInfo(2));
			Assert.NotNull(LevelUnlockInfoManager.instance);
			Assert.NotNull(LoadingTipsManager.instance);
			Assert.NotNull(FarmUnlockInfoManager.instance);
			Assert.NotNull(PlantUnlockInfoManager.instance);
			Assert.NotNull(ScoreSectionInfoManager.instance);
			Assert.NotNull(ShopItemTableManager.instance);
			Assert.NotNull(ServerPostManager.instance);
			Assert.NotNull(DialogList.instance.m_DialogList);
			Assert.Equal(2, ChapterListMgr.instance.GetChapterList().Count);
			Assert.NotEmpty(ServerSessionMgr.m_ExtraChapterJson);
			Assert.Equal("English", ConversationTextManager.GetText("LanguageName"));
		}

		[Fact]
		public void TableThatFailsToParseLeavesInitUnfinished()
		{
			// The setting archive is read before the plain files; this one holds a LevelInfoManager
			// table that has lost its header rows, so the parser finds no data area in it.
			string shipped = Path.Combine(Application.streamingAssetsPath, "csvData", "LevelInfoManager.csv");
			// The archive uses the file name the loader expects and is installed as the setting
			// file before the boot scene starts.
			string zipPath = Path.Combine(DataPath, ZipLoaderManager.SETTING_FILE_NAME);
			using (ZipArchive zip = ZipFile.Open(zipPath, ZipArchiveMode.Create))
			using (StreamWriter writer = new StreamWriter(zip.CreateEntry("LevelInfoManager.csv").Open()))
				writer.Write(string.Join("\n", File.ReadAllLines(shipped).Where(line => !line.StartsWith("#"))));
			ZipLoaderManager.instance.settingFile = new ZipLoader(zipPath);

			Boot.CreateBootScene();
			Assert.True(EngineLoop.RunUntil(LoadedTables.Loaded, 30));
			// A few more frames give any later table time to appear before the checks.
			EngineLoop.Run(5);

			// Only the bad table is missing, while the EXP table still loads.
			Assert.Null(LevelInfoManager.instance);
			Assert.NotNull(EXPInfoManager.instance);
			Assert.False(InitStage.IsAllFinished());
		}
	}
}
