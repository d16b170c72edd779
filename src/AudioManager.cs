/*
 * Lazily created singleton that plays sounds as one-shots through an AudioSource on the scene's
 * AudioListener. It finds or creates that listener the first time a clip is played. String ids are
 * resolved to AudioEntry records through AudioSourceManager, and clips are loaded through
 * ResourceCenter. The "Setting_SoundFX" player preference, stored as a bool string, silences the
 * GameObject and string overloads when it is false.
 */
using UnityEngine;

public class AudioManager {
    private AudioManager() { }

    public static string SOUND_HIDE_HINT = "Case_PickUp";
    public static string SOUND_EVENT_START = "Case_Start";
    public static string SOUND_QUEST_EXPAND = "UI_Expansion";
    public static string SOUND_MAP_ADVANCE = "MAP_ADVANCE";

    public static AudioManager instance
    {
        get
        {
            if (mInstance == null)
            {
                mInstance = new AudioManager();
            }
            return mInstance;
        }
    }

    private AudioListener mListener;
    private static AudioManager mInstance;

    public void Init()
    {
    }

    /// <summary>
    /// The listener is cached. It prefers any existing AudioListener, else adds one to the main
    /// camera or, failing that, to any camera.
    /// </summary>
    void UpdateListener()
    {
        if (mListener == null)
        {
            mListener = GameObject.FindObjectOfType(typeof(AudioListener)) as AudioListener;
            if (mListener == null)
            {
                Camera cam = Camera.main;
                if (cam == null)
                {
                    cam = GameObject.FindObjectOfType(typeof(Camera)) as Camera;
                }
                if (cam != null)
                {
                    mListener = cam.gameObject.AddComponent<AudioListener>();
                }
            }
        }
    }

    /// <summary>
    /// Plays the object's own AudioSource, but returns null even when something played.
    /// </summary>
    public AudioSource PlaySound(GameObject go)
    {
        string key = "Setting_SoundFX";
        if (PlayerPrefs.HasKey(key) && !bool.Parse(PlayerPrefs.GetString(key)))
        {
            return null;
        }

        if (go.audio != null)
        {
            go.audio.Play();
        }
        return null;
    }

    public AudioSource PlaySound(string param)
    {
        string key = "Setting_SoundFX";
        if (PlayerPrefs.HasKey(key) && !bool.Parse(PlayerPrefs.GetString(key)))
        {
            return null;
        }
        // Accepts "id" or "id,volume". For example, "Click,0.5" plays Click at 0.5. A plain id
        // uses the entry's own volume. An unparsable volume becomes 1, and fields after the second
        // are ignored.
        string[] audioEntryGroup = param.Split(',');

        if (audioEntryGroup.Length == 1)
        {
            AudioEntry entry = AudioSourceManager.instance.getAudioSources(param);
            if (entry != null)
            {
                return PlaySound(param, entry.volume);
            }
            return null;
        }

        float volume = 0;
        if (!float.TryParse(audioEntryGroup[1], out volume))
        {
            volume = 1;
        }

        return PlaySound(audioEntryGroup[0], volume);
    }

    public AudioSource PlaySound(string id, float volume)
    {
        AudioEntry entry = AudioSourceManager.instance.getAudioSources(id);
        if (entry == null)
        {
            return null;
        }

        return PlaySound(entry, volume);
    }

    /// <summary>
    /// Returns the listener's source even when clip is null and nothing plays.
    /// </summary>
    public AudioSource PlaySound(AudioClip clip, float volume)
    {
        UpdateListener();
        if (mListener != null)
        {
            AudioSource source = mListener.audio;
            if (source == null)
            {
                source = mListener.gameObject.AddComponent<AudioSource>();
            }
            if (clip != null)
            {
                source.PlayOneShot(clip, volume);
            }
            return source;
        }
        return null;
    }

    /// <summary>
    /// Acts only after a sound has already located the listener; it toggles the listener's
    /// AudioSource.
    /// </summary>
    public void Mute(bool mute)
    {
        if (mListener != null)
        {
            AudioSource source = mListener.audio;
            if (mute)
            {
                source.enabled = false;
            }
            else
            {
                source.enabled = true;
            }
        }
    }

    public AudioSource PlaySound(AudioEntry entry, float volume)
    {
        Debug.Log("Play sound:" + entry.name);
        UpdateListener();
        if (mListener != null)
        {
            AudioSource source = mListener.audio;
            if (source == null)
            {
                source = mListener.gameObject.AddComponent<AudioSource>();
            }
            // The entry's filePath is loaded with the ".prefab" extension, and the result is used
            // only if it is an AudioClip.
            AudioClip clip = ResourceCenter.instance.getResource(entry.filePath, ".prefab") as AudioClip;
            if (clip != null)
            {
                source.PlayOneShot(clip, volume);
            }
            return source;
        }
        return null;
    }
}
