// Stand-in for UnityEngine's audio: AudioSource, AudioClip, AudioListener. Nothing sounds; a source
// keeps its clip and settings and counts as playing from Play until Stop or, for a clip that does
// not loop, until the clip's length has passed (in unscaled time, as audio ignores timeScale).
namespace UnityEngine
{
	/// <summary>A clip's length in seconds; a placeholder clip (no sound data here) lasts one second.</summary>
	public class AudioClip : Object
	{
		public float length { get { return 1f; } }
	}

	public class AudioListener : Behaviour { }

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public bool loop;
		public float volume = 1f;
		public bool mute;

		bool m_Playing;
		float m_Start, m_OneShotEnd = float.NegativeInfinity;

		static float Now { get { return Time.realtimeSinceStartup; } }

		// A disabled source, or one on an inactive object, does not play.
		bool Live { get { return enabled && gameObject.activeInHierarchy; } }

		public bool isPlaying
		{
			get
			{
				if (!Live) return false;
				if (Now < m_OneShotEnd) return true;
				if (!m_Playing || clip == null) return false;
				if (!loop && Now - m_Start >= clip.length) m_Playing = false;
				return m_Playing;
			}
		}

		public void Play() { PlayDelayed(0f); }

		public void PlayDelayed(float delay)
		{
			m_Playing = clip != null && Live;
			m_Start = Now + delay;
		}

		public void PlayOneShot(AudioClip clip) { PlayOneShot(clip, 1f); }

		public void PlayOneShot(AudioClip clip, float volumeScale)
		{
			if (clip != null && Live) m_OneShotEnd = Mathf.Max(m_OneShotEnd, Now + clip.length);
		}

		public void Pause() { m_Playing = false; }

		public void Stop()
		{
			m_Playing = false;
			m_OneShotEnd = float.NegativeInfinity;
		}
	}
}
