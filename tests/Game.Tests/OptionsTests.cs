/*
 * Checks the option bar's behaviour after booting to the main menu. OptionBar builds the button
 * under a two-level root together with its music and sound overlays. The tests click UICamera
 * buttons that send ActivateOptionItem, ToggleMusic and ToggleSound, then read SetActivate and
 * ShowOptionPanel broadcasts, MasterAudio's mute flags, overlay alphas and the SaveSlot entries.
 * Switch state is read back from SaveSlot when a new bar is built.
 */
using System.Collections.Generic;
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
		/// <summary>The option bar as the menus hold it: the button two levels under its root, with the mute overlays.</summary>
		static OptionButton OptionBar(out UISprite musicOff, out UISprite soundOff)
		{
			UISprite music = new GameObject("MusicOff").AddComponent<UISprite>();
			UISprite sound = new GameObject("SoundOff").AddComponent<UISprite>();
			GameObject root = new GameObject("OptionRoot");
			GameObject anchor = new GameObject("OptionAnchor");
			// The root, anchor and button chain makes option.transform.root the OptionRoot, which
			// later lines keep across loads or destroy as a whole.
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
			MenuScene.BootToMainMenu();
			OptionButton option = OptionBar(out _, out _);
			// The bar must survive loading FarmScene for the test to see the menu shut after the
			// load.
			GameObject.DontDestroyOnLoad(option.transform.root.gameObject);
			GameObject menuButton = UIKit.Button("OptionMenuButton", "ActivateOptionItem");
			GameObject.DontDestroyOnLoad(menuButton);
			List<string> menu = UIKit.Listen("SetActivate", option.gameObject);
			List<string> version = UIKit.Listen("SetVersionText");

			// Two frames in, the last SetActivate is False: the menu starts closed.
			EngineLoop.Run(2);
			Assert.Equal("False:", menu[^1]);
			menu.Clear();

			UICamera.Click(menuButton);
			// The panel made after the click sends the version text, expected as the bundle
			// version followed by " Unknown IP".
			new GameObject("OptionPanel").AddComponent<OptionPanel>();
			EngineLoop.Frame();
			Assert.Equal(new[] { "True:" }, menu);
			Assert.Equal(new[] { "True:" + CurrentBundleVersion.version + " Unknown IP" }, version);

			// Two more clicks give False then True, so each click flips the menu.
			UICamera.Click(menuButton);
			UICamera.Click(menuButton);
			Assert.Equal(new[] { "True:", "False:", "True:" }, menu);

			EventManager.Broadcast("UIGameLoadLevel", null, true, "FarmScene");
			Assert.True(EngineLoop.RunUntil(() => Application.loadedLevelName == "FarmScene", 30));
			EngineLoop.Frame();
			Assert.Equal("False:", menu[^1]);
		}

		[Fact]
		public void MusicAndSoundSwitchesMuteApartAndAreRemembered()
		{
			MenuScene.BootToMainMenu();
			GameObject musicButton = UIKit.Button("MusicButton", "ToggleMusic");
			GameObject soundButton = UIKit.Button("SoundButton", "ToggleSound");
			OptionButton option = OptionBar(out UISprite musicOff, out UISprite soundOff);
			EngineLoop.Frame();
			// Alpha 0 on an overlay means its sound is on; 1 means muted.
			Assert.Equal(0f, musicOff.alpha);
			Assert.False(MasterAudio.PlaylistsMuted);

			UICamera.Click(musicButton);
			Assert.True(MasterAudio.PlaylistsMuted);
			Assert.False(MasterAudio.MixerMuted);
			Assert.Equal(1f, musicOff.alpha);
			Assert.Equal(0f, soundOff.alpha);
			// The music switch is saved under UNLOCK with key "MusicEnable", 0 when off and 1 by
			// default.
			Assert.Equal(0, SaveSlot.instance.GetData(SaveSlot.savetype.UNLOCK, "MusicEnable", 1));

			// The next scene's option bar starts from the saved switches.
			Object.Destroy(option.transform.root.gameObject);
			EngineLoop.Frame();
			// Unmuting by hand before building a new bar proves the bar restores the mute from the
			// save, not from MasterAudio.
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
			// Music back on is saved as 1 while sound stays saved as 0, so the two switches are
			// stored separately.
			Assert.Equal(1, SaveSlot.instance.GetData(SaveSlot.savetype.UNLOCK, "MusicEnable", 1));
			Assert.Equal(0, SaveSlot.instance.GetData(SaveSlot.savetype.UNLOCK, "SoundEnable", 1));
		}

		[Fact]
		public void OptionBarHidesWhileAResultPanelOrATutorialIsUp()
		{
			MenuScene.BootToMainMenu();
			OptionBar(out _, out _);
			// Registering this object under "WinPanel2" hides the bar, and destroying it shows the
			// bar again.
			GameObject winPanel = new GameObject("WinPanel2");
			List<string> bar = UIKit.Listen("ShowOptionPanel");
			EngineLoop.Run(2);
			Assert.Empty(bar);

			UISystem.RegisterObject(winPanel, "WinPanel2");
			EngineLoop.Run(2);
			Object.Destroy(winPanel);
			EngineLoop.Run(2);
			Assert.Equal(new[] { "False:", "True:" }, bar);

			// Setting the tutorial flag for one frame is enough to hide the bar, and clearing it
			// shows the bar again.
			MainMenuSystem.m_isAvatarTutorial = true;
			EngineLoop.Frame();
			MainMenuSystem.m_isAvatarTutorial = false;
			EngineLoop.Frame();
			Assert.Equal(new[] { "False:", "True:", "False:", "True:" }, bar);
		}
	}
}
