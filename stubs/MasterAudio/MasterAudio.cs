// Stand-in for the Master Audio asset (MasterAudio, PlaySoundResult, SoundGroupVariation): the sound
// groups of the absent scene are not known, so each sound name asked for gets one variation, an
// object with an AudioSource that keeps its playing, looping and mute state and sounds nothing.
// Muting the mixer mutes every variation; the playlists play nothing either way.
using System.Collections.Generic;
using UnityEngine;

public class MasterAudio : MonoBehaviour
{
	private static readonly Dictionary<string, SoundGroupVariation> variations = new Dictionary<string, SoundGroupVariation>();
	private static bool mixerMuted = false;

	public static bool PlaylistsMuted { get; set; }

	public static bool MixerMuted
	{
		get { return mixerMuted; }
		set
		{
			mixerMuted = value;
			foreach (SoundGroupVariation variation in variations.Values)
			{
				if (variation != null)
				{
					variation.audio.mute = value;
				}
			}
		}
	}

	public static PlaySoundResult PlaySound(string sType)
	{
		SoundGroupVariation variation = GetVariation(sType);
		variation.audio.Play();

		PlaySoundResult result = new PlaySoundResult();
		result.ActingVariation = variation;
		return result;
	}

	/// <summary>
	/// The variation is placed at the position once, when the sound starts.
	/// </summary>
	public static PlaySoundResult PlaySound3D(string sType, Vector3 sourcePosition)
	{
		PlaySoundResult result = PlaySound(sType);
		result.ActingVariation.transform.position = sourcePosition;
		return result;
	}

	public static void StopAllOfSound(string sType)
	{
		SoundGroupVariation variation;
		if (variations.TryGetValue(sType, out variation) && variation != null)
		{
			variation.Stop();
		}
	}

	/// <summary>
	/// A variation destroyed with its scene, or by an engine reset, is made again.
	/// </summary>
	private static SoundGroupVariation GetVariation(string sType)
	{
		SoundGroupVariation variation;
		if (!variations.TryGetValue(sType, out variation) || variation == null)
		{
			GameObject host = new GameObject(sType);
			DontDestroyOnLoad(host);
			host.AddComponent<AudioSource>();
			variation = host.AddComponent<SoundGroupVariation>();
			variations[sType] = variation;
		}
		variation.audio.mute = mixerMuted;
		return variation;
	}
}

public class PlaySoundResult
{
	public SoundGroupVariation ActingVariation;
}

public class SoundGroupVariation : MonoBehaviour
{
	public void Stop(bool stopEndDetection = false)
	{
		audio.Stop();
	}
}
