/*
 * Boots the game under a chosen device language, then checks the text tables. It covers which
 * language boot picks from the list it may show, and that a ChangeLanguage broadcast reloads
 * labels in another language. It also checks how GetText resolves $key$ references, overrides and
 * unknown keys.
 */
using Telmeno;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class LanguageTests : GameTest
	{
		/// <summary>
		/// Sets the device language before the boot scene exists and StageEntry's list and fallback
		/// before any frame runs. It then runs up to 30 frames until LoadedTables.Loaded holds. A
		/// null canShow becomes an empty list, so no device language is listed.
		/// </summary>
		static void BootToTables(SystemLanguage device = SystemLanguage.English, SystemLanguage[] canShow = null, SystemLanguage fallback = SystemLanguage.English)
		{
			Application.systemLanguage = device;
			StageEntry entry = Boot.CreateBootScene().GetComponent<StageEntry>();
			entry.CanShowLanguage = canShow ?? new SystemLanguage[0];
			entry.DefaultLanguage = fallback;
			Assert.True(EngineLoop.RunUntil(LoadedTables.Loaded, 30));
		}

		[Fact]
		public void ChangeLanguageReloadsTheTextsOfAnotherLanguage()
		{
			BootToTables();
			// The label has no text of its own and gets it from the key Quit through
			// ConversationTextMapping on the next frame.
			UILabel quit = Make<UILabel>("QuitLabel", l => l.gameObject.AddComponent<ConversationTextMapping>().textKey = "Quit");
			EngineLoop.Frame();
			Assert.Equal("Quit", quit.text);

			// What the debug menu's language buttons do.
			StageManager.instance.language = Language.FRENCH;
			EventManager.Broadcast("ChangeLanguage", null, true, null);
			EngineLoop.Frame();

			// One frame after the broadcast the same label, with no new key, shows the French
			// text.
			Assert.Equal("Quitter", quit.text);
			Assert.Equal("Français", ConversationTextManager.GetText("LanguageName"));
			Assert.Equal("Réessayer", ConversationTextManager.GetText("Retry"));
		}

		[Fact]
		public void BootTakesTheDeviceLanguageOnlyWhenItIsListed()
		{
			// A French device with French listed keeps French.
			BootToTables(SystemLanguage.French, new SystemLanguage[] { SystemLanguage.French }, SystemLanguage.English);
			Assert.Equal(Language.FRENCH, StageManager.instance.language);
			Assert.Equal("Français", ConversationTextManager.GetText("LanguageName"));

			// The game is restarted so the second boot starts from nothing.
			RestartGame();
			// A German device is not in the list, so the fallback Spanish is taken, not English.
			BootToTables(SystemLanguage.German, new SystemLanguage[] { SystemLanguage.French }, SystemLanguage.Spanish);
			Assert.Equal(Language.SPANISH, StageManager.instance.language);
			Assert.Equal("Español", ConversationTextManager.GetText("LanguageName"));
		}

		[Fact]
		public void TextResolvesReferencesThroughOverridesAndTheTable()
		{
			BootToTables();
			ConversationTextManager.SetOverrideText("UnlockStage", "$Hansel$ 01");
			ConversationTextManager.SetOverrideText("Retry", "Again");

			// The expected text holds the UnlockStage override with its $Hansel$ replaced, so
			// overrides count wherever another text refers to them.
			Assert.Equal("Clear Hansel 01 to unlock.", ConversationTextManager.GetText("QualificationStageText"));
			Assert.Equal("Again", ConversationTextManager.GetText("Retry"));
			// A reference whose text refers to itself is put in once.
			ConversationTextManager.SetOverrideText("Echo", "echo $Echo$");
			ConversationTextManager.SetOverrideText("Shout", "$Echo$!");
			// Shout puts Echo's text in once; the $Echo$ inside that text is left as written, not
			// expanded again.
			Assert.Equal("echo $Echo$!", ConversationTextManager.GetText("Shout"));
			Assert.Equal("[FixMe[NoSuchKey]]", ConversationTextManager.GetText("NoSuchKey"));
		}
	}
}
