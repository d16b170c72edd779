/*
 * Drives the music controller and the sound-effect player through the engine loop, then checks
 * their volumes, clips and play state. SoundTable puts a three-entry table into the scene, and
 * Music attaches an AudioSource to a BGMController and hands that source back. Each test builds
 * the table before the controller or PlaySound is asked for a name.
 */
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// Sound and music: BGMController's fades and AudioManager's sound effects, both looking their
	/// sounds up in the AudioSourceManager table the scene fills.
	/// </summary>
	public class SoundTests : GameTest
	{
		/// <summary>
		/// Builds one table row. For music, the volume field is the level the fade-in ends at (0.8
		/// for BGM_Title, 0.5 for BGM_Farm in the first test).
		/// </summary>
		static AudioEntry Entry(string name, string filePath, float volume)
		{
			return new AudioEntry { name = name, filePath = filePath, volume = volume };
		}

		static void SoundTable()
		{
			// One music path has no extension and the other ends in .mp3. The first test still
			// expects the clip names BGM_Title and BGM_Farm from them.
			Make<AudioSourceManager>("AudioSourceManager", m => m.audioEntries = new[]
			{
				Entry("BGM_Title", "Audio/Music/BGM_Title", 0.8f),
				Entry("BGM_Farm", "Audio/Music/BGM_Farm.mp3", 0.5f),
				Entry(AudioManager.SOUND_HIDE_HINT, "Audio/Sound/Case_PickUp.wav", 0.6f),
			});
		}

		static AudioSource Music()
		{
			// Returning the wired source lets the tests read the controller's volume, clip and
			// play state directly.
			return Make<BGMController>("BGMController", c => c.source = c.gameObject.AddComponent<AudioSource>()).source;
		}

		[Fact]
		public void MusicFadesOutTheOldClipBeforeFadingInTheNext()
		{
			SoundTable();
			AudioSource source = Music();

			// With nothing playing, the clip starts at once and loops. Its fade-in is near half of
			// 0.8 after 15 frames and at the full 0.8 after 35.
			BGMController.getInstance().setNextClip("BGM_Title");
			Assert.True(source.isPlaying);
			Assert.Equal("BGM_Title", source.clip.name);
			Assert.True(source.loop);
			EngineLoop.Run(15);
			Assert.InRange(source.volume, 0.35f, 0.45f);
			EngineLoop.Run(20);
			Assert.Equal(0.8f, source.volume);

			// A clip is already playing, so the old one fades out first. After 15 frames it is
			// still BGM_Title at about half volume, by frame 35 BGM_Farm has replaced it, and 35
			// more frames bring it to its own 0.5.
			BGMController.getInstance().setNextClip("BGM_Farm");
			EngineLoop.Run(15);
			Assert.Equal("BGM_Title", source.clip.name);
			Assert.InRange(source.volume, 0.35f, 0.45f);

			EngineLoop.Run(20);
			Assert.Equal("BGM_Farm", source.clip.name);
			Assert.True(source.isPlaying);
			EngineLoop.Run(35);
			Assert.Equal(0.5f, source.volume);
		}

		[Fact]
		public void TemporaryFadeKeepsTheMusicPlayingSilently()
		{
			SoundTable();
			AudioSource source = Music();
			BGMController.getInstance().setNextClip("BGM_Title");
			EngineLoop.Run(35);

			// The volume reaches 0 within 20 frames, but the source keeps playing. FadeIn then
			// brings the same clip back to 0.8.
			BGMController.getInstance().TempFadeOut(0.5f);
			EngineLoop.Run(20);
			Assert.Equal(0f, source.volume);
			Assert.True(source.isPlaying);

			BGMController.getInstance().FadeIn();
			EngineLoop.Run(35);
			Assert.Equal(0.8f, source.volume);
			Assert.Equal("BGM_Title", source.clip.name);
		}

		[Fact]
		public void SoundEffectsPlayOnTheCameraListenerUnlessTurnedOff()
		{
			SoundTable();
			GameObject cam = new GameObject("Main Camera", typeof(Camera));
			cam.tag = "MainCamera";

			// PlaySound gives the main camera an AudioListener and an AudioSource and returns that
			// source. A name missing from the table returns null.
			AudioSource source = AudioManager.instance.PlaySound(AudioManager.SOUND_HIDE_HINT);
			Assert.NotNull(cam.GetComponent<AudioListener>());
			Assert.Same(cam.GetComponent<AudioSource>(), source);
			Assert.True(source.isPlaying);
			Assert.Null(AudioManager.instance.PlaySound("NoSuchSound"));

			EngineLoop.Run(40);
			Assert.False(source.isPlaying);
			// A name with a ",0.3" suffix is still found. Once the first play has ended after 40
			// frames, the same camera source is reused.
			Assert.Same(source, AudioManager.instance.PlaySound(AudioManager.SOUND_HIDE_HINT + ",0.3"));
			Assert.True(source.isPlaying);

			EngineLoop.Run(40);
			// With this preference set to "False", PlaySound returns null and nothing plays.
			// Mute(true) then disables the camera's source.
			PlayerPrefs.SetString("Setting_SoundFX", "False");
			Assert.Null(AudioManager.instance.PlaySound(AudioManager.SOUND_HIDE_HINT));
			Assert.False(source.isPlaying);

			AudioManager.instance.Mute(true);
			Assert.False(source.enabled);
		}
	}
}
