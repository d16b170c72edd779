/*
 * Plays story pictures, conversations and character emotions through events and engine frames,
 * then checks what the scene shows. StoryScene creates the named objects the story manager works
 * with, loads the texts and level table, and adds a spawner for the enter-story panel. Tests then
 * add APUIGame and select a stage with ActiveStageInfo before sending story events. The
 * conversation tests answer dialogs with yes, no, OK or the back key, and the emotion test swaps
 * prefabs shown at an anchor transform.
 */
using System.Collections.Generic;
using Telmeno;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class StoryTests : GameTest
	{
		/// <summary>The story page of the game scene: background, book page and skip button.</summary>
		static StoryManager StoryScene()
		{
			UIKit.LoadTexts();
			LevelInfoManager.instance = (LevelInfoManager)UIKit.Csv("LevelInfoManager");
			// The tests find these by name. The first test expects story pictures to be parented
			// to BookPage.
			new GameObject("backgroundSprite").AddComponent<UITexture>();
			new GameObject("BookPage");
			GameObject skipAnchor = new GameObject("AnchorTopRightSkipButton");
			// The skip button starts inactive. The tests expect it to stay off for an unseen story
			// and to turn on once ENTERED_STORY is 1.
			UIKit.Child(skipAnchor, "SkipButton").SetActive(false);
			// The spawner turns LoadEnterStoryPanel into the EnterStoryPanel object that the first
			// test finds through UISystem.
			Make<EventToUISpawner>("EnterStorySpawner", s =>
			{
				s.m_eventID = "LoadEnterStoryPanel";
				s.prefab = UIKit.Prefab("Prefabs/UI/EnterStoryPanel");
			});
			return Make<StoryManager>("StoryManager");
		}

		static string Shown(StoryManager story)
		{
			// Pictures are instantiated from prefabs, so the names compared below carry Unity's
			// "(Clone)" suffix. Null means no picture is shown.
			return story.currObj != null ? story.currObj.name : null;
		}

		[Fact]
		public void PlayingAStageWithAStoryShowsItsPicturesThenLoadsTheStage()
		{
			StoryManager story = StoryScene();
			// 0 marks the story as unseen. After Play, the test expects 1 to be saved.
			SaveSlot.instance.SaveData(SaveSlot.savetype.ENTERED_STORY, 0, "Stage02-01");
			Make<APUIGame>("UIGame");
			EventManager.Broadcast("ActiveStageInfo", null, true, "Stage02-01");

			// Play on a stage with a story opens the story panel and shows the first picture
			// instead of loading the stage.
			EventManager.Broadcast("StageInfo-Play", null, false, "Force");
			Assert.NotNull(UISystem.GetObject("EnterStoryPanel"));
			Assert.Equal("Story02_CandyHouse(Clone)", Shown(story));
			Assert.Same(GameObject.Find("BookPage").transform, story.currObj.transform.parent);
			Assert.False(GameObject.Find("AnchorTopRightSkipButton").transform.Find("SkipButton").gameObject.activeSelf);
			Assert.Equal(1, System.Convert.ToInt32(SaveSlot.instance.GetData(SaveSlot.savetype.ENTERED_STORY, "Stage02-01", 0)));

			// storyTime is 5 seconds a picture.
			EngineLoop.Run(149);
			Assert.Equal("Story02_CandyHouse(Clone)", Shown(story));
			// The second picture appears between frames 149 and 151, and the stage is still not
			// loaded.
			EngineLoop.Run(2);
			Assert.Equal("Story02_Path(Clone)", Shown(story));
			Assert.NotEqual("Stage02-01", Application.loadedLevelName);

			// A FrameCount above 290 means the stage loaded only after roughly two 150-frame
			// pictures.
			Assert.True(EngineLoop.RunUntil(() => Application.loadedLevelName == "Stage02-01", 160));
			Assert.True(EngineLoop.FrameCount > 290);
		}

		[Fact]
		public void SeenStoryOffersSkipAndAStageWithoutStoryShowsNone()
		{
			StoryManager story = StoryScene();
			Make<APUIGame>("UIGame");
			List<string> finished = UIKit.Listen("StoryFinishPlay");

			EventManager.Broadcast("ActiveStageInfo", null, true, "Stage02-02");
			// The EnterStory broadcast returns false for Stage02-02, which has no story, and no
			// panel is made. For Stage02-01 it returns true.
			Assert.False(EventManager.Broadcast("EnterStory", null, false, string.Empty));
			Assert.Null(UISystem.GetObject("EnterStoryPanel"));

			// A story already seen shows the skip button.
			SaveSlot.instance.SaveData(SaveSlot.savetype.ENTERED_STORY, 1, "Stage02-01");
			EventManager.Broadcast("ActiveStageInfo", null, true, "Stage02-01");
			Assert.True(EventManager.Broadcast("EnterStory", null, false, string.Empty));
			GameObject skip = GameObject.Find("AnchorTopRightSkipButton").transform.Find("SkipButton").gameObject;
			Assert.True(skip.activeSelf);

			// Skipping plays the stage at once, and the story's own finish later is not sent again.
			EventManager.Broadcast("SwitchStoryToPlay", null, false, string.Empty);
			// Skipping sends StoryFinishPlay once. Running 320 frames, longer than the story took
			// in the first test, does not send it a second time.
			Assert.Single(finished);
			EngineLoop.Run(320);
			Assert.Single(finished);
		}

		[Fact]
		public void LeavingAStageWithAStoryShowsItThenGoesOnToTheNextStage()
		{
			// Stage01-05 is loaded and selected. LeaveStory then shows Story01_House in the
			// leave-story panel.
			Application.LoadLevel("Stage01-05");
			EngineLoop.Frame();
			StoryManager story = StoryScene();
			Make<APUIGame>("UIGame");
			Make<EventToUISpawner>("LeaveStorySpawner", s =>
			{
				s.m_eventID = "LoadLeaveStoryPanel";
				s.prefab = UIKit.Prefab("Prefabs/UI/LeaveStoryPanel");
			});
			List<string> winNext = UIKit.Listen("Win-Next");
			EventManager.Broadcast("ActiveStageInfo", null, true, "Stage01-05");

			EventManager.Broadcast("LeaveStory", null, true, string.Empty);
			Assert.NotNull(UISystem.GetObject("LeaveStoryPanel"));
			Assert.Equal("Story01_House(Clone)", Shown(story));
			// No Win-Next after 140 frames but one within 20 more, so the story's end sends
			// Win-Next at about frame 150.
			EngineLoop.Run(140);
			Assert.Empty(winNext);
			Assert.True(EngineLoop.RunUntil(() => winNext.Count > 0, 20));
		}

		[Fact]
		public void ConversationShowsEachEntryInTurnAndSendsItsEvents()
		{
			UIKit.LoadTexts();
			// Each dialog prefab gets a Text child with a UILabel. The test reads the shown line
			// from it.
			foreach (string panel in new[] { "DialogConversationPanel", "DialogPanel-OK" })
				UIKit.Child(UIKit.Prefab(UtilityConfig.instance.getPrefabsDialogPath() + panel), "Text").AddComponent<UILabel>();
			Make<EventToConversation>("Conversation", c =>
			{
				c.m_eventID = "StartConversation";
				c.onFinishEvent = UIKit.Events();
			});
			List<string> tutorialEnd = UIKit.Listen("ExtraStageTutorialEnd");

			// Each Yes advances one entry. Entries 01 and 02 appear in the conversation panel,
			// ExtraStageTutorialEnd comes after the second Yes, and entry 03 appears in an OK
			// dialog. Closing that dialog sends nothing more.
			EventManager.Broadcast("StartConversation", null, true, "ExtraStage_Tutorial01");
			Assert.Equal(ConversationTextManager.GetText("ExtraTutorial01_01", true), UISystem.GetObject("DialogConversationPanel").GetComponentInChildren<UILabel>().text);
			// A frame passes after the start so the following answer is taken, as the skip test
			// shows.
			EngineLoop.Frame();

			EventManager.Broadcast("DialogYesNo-Yes", null, true, string.Empty);
			// Two frames give the panel time to show the next entry.
			EngineLoop.Run(2);
			Assert.Equal(ConversationTextManager.GetText("ExtraTutorial01_02", true), UISystem.GetObject("DialogConversationPanel").GetComponentInChildren<UILabel>().text);
			Assert.Empty(tutorialEnd);

			EventManager.Broadcast("DialogYesNo-Yes", null, true, string.Empty);
			EngineLoop.Run(2);
			Assert.Equal(new[] { "True:" }, tutorialEnd);
			Assert.Equal(ConversationTextManager.GetText("ExtraTutorial01_03", true), UISystem.GetObject("DialogPanel-OK").GetComponentInChildren<UILabel>().text);

			EventManager.Broadcast("CloseDialogOK", null, true, string.Empty);
			EngineLoop.Run(2);
			Assert.False(DialogSystem.AnyDialogExist());
			Assert.Single(tutorialEnd);
		}

		[Fact]
		public void SkippingAConversationSendsTheSkipEventsUpToItsStop()
		{
			UIKit.LoadTexts();
			Make<EventToConversation>("Conversation", c =>
			{
				c.m_eventID = "StartConversation";
				c.onFinishEvent = UIKit.Events();
			});
			List<string> tutorialEnd = UIKit.Listen("ExtraStageTutorialEnd");

			// The answer in the frame the conversation starts is not taken as a skip.
			EventManager.Broadcast("StartConversation", null, true, "ExtraStage_Tutorial01");
			EventManager.Broadcast("SkipConversation", null, true, string.Empty);
			Assert.Empty(tutorialEnd);
			EngineLoop.Frame();

			// No skips the rest. The tutorial end is sent at once, every dialog closes, and none
			// reopens in the next three frames.
			EventManager.Broadcast("DialogYesNo-No", null, true, string.Empty);
			Assert.Equal(new[] { "True:" }, tutorialEnd);
			Assert.False(DialogSystem.AnyDialogExist());
			EngineLoop.Run(3);
			Assert.False(DialogSystem.AnyDialogExist());

			// The back key skips a conversation too.
			Make<APUIGame>("UIGame");
			EventManager.Broadcast("StartConversation", null, true, "ExtraStage_Tutorial01");
			EngineLoop.Frame();
			Assert.NotNull(UISystem.GetObject("DialogConversationPanel"));
			Input.SetKey(KeyCode.Escape, true);
			EngineLoop.Frame();
			Assert.Equal(2, tutorialEnd.Count);
			Assert.False(DialogSystem.AnyDialogExist());
			EngineLoop.Frame();
			Assert.Null(UISystem.GetObject("DialogConversationPanel"));
		}

		[Fact]
		public void CharacterShowsOneEmotionAtATimeAtItsAnchor()
		{
			GameObject happy = UIKit.Prefab("Prefabs/Emotion/Happy");
			GameObject angry = UIKit.Prefab("Prefabs/Emotion/Angry");
			GameObject head = new GameObject("Head");
			head.transform.position = new Vector3(1, 2, 3);
			// The list has two entries named Happy. The test expects Happy(Clone), so the first
			// matching entry is the one shown.
			CharacterEmotion character = Make<CharacterEmotion>("Gretel", c =>
			{
				c.m_emotionList = new EmotionItem[]
				{
					new EmotionItem { name = "Happy", prefabObj = happy },
					new EmotionItem { name = "Angry", prefabObj = angry },
					new EmotionItem { name = "Happy", prefabObj = angry },
				};
				c.m_emotionPosition = head.transform;
				c.m_showEventId = "GretelEmotion";
				c.m_stopEventId = "GretelEmotionStop";
			});
			EngineLoop.Frame();

			EventManager.Broadcast("GretelEmotion", null, true, "Happy");
			GameObject shown = GameObject.Find("Happy(Clone)");
			Assert.NotNull(shown);
			// The emotion is placed at the anchor transform's world position.
			Assert.Equal(new Vector3(1, 2, 3), shown.transform.position);

			EventManager.Broadcast("GretelEmotion", null, true, "Angry");
			EngineLoop.Frame();
			// Destroyed Unity objects compare equal to null, which is how the removal of the
			// previous emotion is checked.
			Assert.True(shown == null);
			shown = GameObject.Find("Angry(Clone)");
			Assert.NotNull(shown);

			// An unknown emotion keeps the one shown.
			EventManager.Broadcast("GretelEmotion", null, true, "Sleepy");
			EngineLoop.Frame();
			Assert.True(shown != null);

			EventManager.Broadcast("GretelEmotionStop", null, true, string.Empty);
			EngineLoop.Frame();
			Assert.True(shown == null);
		}
	}
}
