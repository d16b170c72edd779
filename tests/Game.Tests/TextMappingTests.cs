/*
 * Checks that a label with ConversationTextMapping takes its key's text, plus an optional prefix,
 * as soon as it is made. It refreshes only on ResetAllText. MappedLabel sets the key and prefix on
 * the mapping inside Make, and the test then swaps text groups and toggles a label.
 */
using Telmeno;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class TextMappingTests : GameTest
	{
		static UILabel MappedLabel(string name, string key, string prefix = null)
		{
			UILabel label = Make<UILabel>(name, l =>
			{
				ConversationTextMapping mapping = l.gameObject.AddComponent<ConversationTextMapping>();
				mapping.textKey = key;
				mapping.prefixText = prefix;
			});
			return label;
		}

		[Fact]
		public void LabelTakesTheTextOfItsKeyAndTakesItAgainWhenTheLanguageChanges()
		{
			UIKit.LoadTexts();
			UILabel retry = MappedLabel("RetryLabel", "Retry");
			UILabel quit = MappedLabel("QuitLabel", "Quit", "> ");
			UILabel missing = MappedLabel("MissingLabel", "NoSuchText");
			Assert.Equal("Retry", retry.text);
			Assert.Equal("> Quit", quit.text);
			// A key with no text shows the key between exclamation marks.
			Assert.Equal("!NoSuchText!", missing.text);
			EngineLoop.Frame();

			// InitStage swaps the text table, then tells every label.
			ConversationTextManager.ClearTextGroup();
			ConversationTextManager.AddTextGroup("Global", UIKit.Json("ConversationTextManager_FRN"));
			// Swapping the text group alone leaves shown labels unchanged.
			Assert.Equal("Retry", retry.text);
			EventManager.Broadcast("ResetAllText");
			Assert.Equal("Réessayer", retry.text);
			Assert.Equal("> Quitter", quit.text);

			// Shown again, a label keeps its text until the next reset.
			retry.gameObject.SetActive(false);
			ConversationTextManager.AddTextGroup("Global", UIKit.Json("ConversationTextManager_ENG"));
			retry.gameObject.SetActive(true);
			Assert.Equal("Réessayer", retry.text);
		}
	}
}
