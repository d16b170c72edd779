/*
 * Plays looping background music on one persistent object and crossfades between tracks.
 * setNextClip stores the requested clip; if music is audible, a fade-out starts instead, and
 * Update loads the stored clip when the volume reaches zero. Fade-ins and fade-outs share
 * sourceVolume, targetVolume, fadeTimer and fadeDuration.
 */
using UnityEngine;

public class Boundary{
	public Vector2 min = Vector2.zero;
	public Vector2 max = Vector2.zero;

}


public class BGMController : MonoBehaviour {

	private const float FADE_TIME = 1.0f; 
	public AudioSource source;
	string nextClip;
	float nextVolume;
	float defaultVolume;
	float sourceVolume;
	float targetVolume;
	float fadeTimer;
	float fadeDuration = FADE_TIME;
	
	bool tmpFadeOutFlag;
	
	// Call it wherever you want, e.g in the Awake or OnGUI or Update function
	public static BGMController getInstance()
	{		
		return GameObject.Find ("BGMController").GetComponent<BGMController>();
	}

	void Start() {
		DontDestroyOnLoad (this.gameObject);
	}
	
	public void setNextClip(string bgmName)
	{
		AudioEntry audioEntry = AudioSourceManager.instance.getAudioSources(bgmName);
		setNextClip(audioEntry.filePath, audioEntry.volume);
	}
	
	public void setNextClip(string bgmName, float bgmVolume)
	{
		nextClip = bgmName;
		nextVolume = bgmVolume;
		
		if(source == null)
		{
			getAudioSource();
		}
		
		// A stopped or silent source switches at once; otherwise the new clip waits in nextClip
		// until the fade-out reaches zero.
		if(source.isPlaying == false || source.volume == 0)
		{
			setClip(nextClip, nextVolume);
			nextClip = null;
		}
		else
		{
			FadeOut(FADE_TIME);
		}
	}
	
	private void getAudioSource()
	{
		source = gameObject.GetComponent<AudioSource>();
		if(source == null)
		{
			source = gameObject.AddComponent<AudioSource>() as AudioSource;
		}
	}
	
	private void setClip(string bgmName, float bgmVolume)
	{
		if(bgmName != null)
		{
			AudioClip clip = ResourceCenter.instance.getResource(bgmName, ".prefab") as AudioClip;
			source.clip = clip;
			defaultVolume = bgmVolume;
			source.loop = true;
			source.volume = 0;
			// Volume starts at 0 and FadeIn sets the target to defaultVolume, so Update ramps it
			// up over FADE_TIME.
			FadeIn();
			source.Play();
		}

	}
	
	public void FadeIn()
	{
		sourceVolume = 0;
		targetVolume = defaultVolume;
		fadeTimer = 0;
		fadeDuration = FADE_TIME;
	}
	
	public void FadeOut(float duration = FADE_TIME)
	{
		sourceVolume = source.volume;
		targetVolume = 0;
		fadeTimer = 0;
		// Duration scales with current loudness so the fade rate matches a full fade: at volume
		// 0.5 with defaultVolume 1, a 1-second fade takes 0.5 seconds.
		fadeDuration = duration * (source.volume / defaultVolume);

	}
	
	public void TempFadeOut(float duration = FADE_TIME)
	{
		tmpFadeOutFlag = true;
		FadeOut(duration);
	}
	void Update()
	{
		if(source.volume != targetVolume)
		{
			fadeTimer += Time.deltaTime;
			
			if(fadeTimer > fadeDuration)
			{
				fadeTimer = fadeDuration;
			}
			source.volume = Mathf.Lerp(sourceVolume, targetVolume, fadeTimer / fadeDuration);
			// A temporary fade-out leaves the clip playing at zero and only clears the flag, so
			// neither a stop nor a clip switch happens.
			if(source.volume == targetVolume && source.volume == 0 && tmpFadeOutFlag == false)
			{
				source.Stop ();
				if(nextClip != null)
				{
					setClip(nextClip, nextVolume);
					nextClip = null;
				}
			}
			else if(source.volume == targetVolume)
			{
				tmpFadeOutFlag = false;
			}
		}
	}
}
