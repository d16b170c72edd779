using Telmeno;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// Options: the option button's menu, its music and sound switches, the bar hiding over other
	/// panels, and the option panel's version label.
	/// </summary>
	public class OptionsTests : GameTest
	{
		static GameObject Button(string name, string eventID)
		{
			NGUIToEvent button = Make<NGUIToEvent>(name, b => b.eventOnNGUI = new EventArray
			{
				eventArray = new[] { new EventElement { eventID = eventID, eventTarget = new Object[0] } }
			});
			button.gameObject.AddComponent<UISprite>();
			return button.gameObject;
		}

		/// <summary>The option bar as the menus hold it: the button two levels under its root, with the mute overlays.</summary>
		static OptionButton OptionBar(out UISprite musicOff, out UISprite soundOff)
		{
			UISprite music = new GameObject("MusicOff").AddComponent<UISprite>();
			UISprite sound = new GameObject("SoundOff").AddComponent<UISprite>();
			GameObject root = new GameObject("OptionRoot");
			GameObject anchor = new GameObject("OptionAnchor");
			anchor.transform.parent = root.transform;
			OptionButton option = Make<OptionButton>("OptionButton", o =>
			{
				o.transform.parent = anchor.transform;
				o.musicDisableUI = music.gameObject;
				o.soundDisableUI = sound.gameObject;
			});
			musicOff = music;
			soundOff = sound;
			return option;
		}

		[Fact]
		public void OptionButtonOpensTheMenuAndALevelLoadClosesIt()
		{
			Boot.CreateBootScene();
			Assert.True(Boot.RunToMainMenu());
			UISprite musicOff, soundOff;
			OptionButton option = OptionBar(out musicOff, out soundOff);
			GameObject.DontDestroyOnLoad(option.transform.root.gameObject);
			GameObject menuButton = Button("OptionMenuButton", "ActivateOptionItem");
			GameObject.DontDestroyOnLoad(menuButton);

			using (HeardEvents menu = new HeardEvents("SetActivate", option.gameObject))
			using (HeardEvents version = new HeardEvents("SetVersionText"))
			{
				EngineLoop.Run(2);
				Assert.False(menu.Bools[menu.Bools.Count - 1]);
				menu.Bools.Clear();

				UICamera.Click(menuButton);
				new GameObject("OptionPanel").AddComponent<OptionPanel>();
				EngineLoop.Frame();
				Assert.Equal(new[] { true }, menu.Bools);
				Assert.Equal(new[] { CurrentBundleVersion.version + " Unknown IP" }, version.Strings);

				UICamera.Click(menuButton);
				UICamera.Click(menuButton);
				Assert.Equal(new[] { true, false, true }, menu.Bools);

				EventManager.Broadcast("UIGameLoadLevel", null, true, "FarmScene");
				Assert.True(EngineLoop.RunUntil(() => Application.loadedLevelName == "FarmScene", 30));
				EngineLoop.Frame();
				Assert.False(menu.Bools[menu.Bools.Count - 1]);
			}
		}

		[Fact]
		public void MusicAndSoundSwitchesMuteApartAndAreRemembered()
		{
			Boot.CreateBootScene();
			Assert.True(Boot.RunToMainMenu());
			GameObject musicButton = Button("MusicButton", "ToggleMusic");
			GameObject soundButton = Button("SoundButton", "ToggleSound");
			UISprite musicOff, soundOff;
			OptionButton option = OptionBar(out musicOff, out soundOff);
			EngineLoop.Frame();
			Assert.Equal(0f, musicOff.alpha);
			Assert.False(MasterAudio.PlaylistsMuted);

			UICamera.Click(musicButton);
			Assert.True(MasterAudio.PlaylistsMuted);
			Assert.False(MasterAudio.MixerMuted);
			Assert.Equal(1f, musicOff.alpha);
			Assert.Equal(0f, soundOff.alpha);
			Assert.Equal(0, SaveSlot.instance.GetData(SaveSlot.savetype.UNLOCK, "MusicEnable", 1));

			// The next scene's option bar starts from the saved switches.
			Object.Destroy(option.transform.root.gameObject);
			EngineLoop.Frame();
			MasterAudio.PlaylistsMuted = false;
			option = OptionBar(out musicOff, out soundOff);
			EngineLoop.Frame();
			Assert.True(MasterAudio.PlaylistsMuted);
			Assert.Equal(1f, musicOff.alpha);

			UICamera.Click(soundButton);
			Assert.True(MasterAudio.MixerMuted);
			Assert.Equal(1f, soundOff.alpha);
			UICamera.Click(musicButton);
			Assert.False(MasterAudio.PlaylistsMuted);
			Assert.True(MasterAudio.MixerMuted);
			Assert.Equal(1, SaveSlot.instance.GetData(SaveSlot.savetype.UNLOCK, "MusicEnable", 1));
			Assert.Equal(0, SaveSlot.instance.GetData(SaveSlot.savetype.UNLOCK, "SoundEnable", 1));
		}

		[Fact]
		public void OptionBarHidesWhileAResultPanelOrATutorialIsUp()
		{
			Boot.CreateBootScene();
			Assert.True(Boot.RunToMainMenu());
			UISprite musicOff, soundOff;
			OptionBar(out musicOff, out soundOff);
			GameObject winPanel = new GameObject("WinPanel2");
			using (HeardEvents bar = new HeardEvents("ShowOptionPanel"))
			{
				EngineLoop.Run(2);
				Assert.Empty(bar.Bools);

				UISystem.RegisterObject(winPanel, "WinPanel2");
				EngineLoop.Run(2);
				Object.Destroy(winPanel);
				EngineLoop.Run(2);
				Assert.Equal(new[] { false, true }, bar.Bools);

				MainMenuSystem.m_isAvatarTutorial = true;
				EngineLoop.Frame();
				MainMenuSystem.m_isAvatarTutorial = false;
				EngineLoop.Frame();
				Assert.Equal(new[] { false, true, false, true }, bar.Bools);
			}
		}
	}
}
