using UnityEngine;

/// <summary>
/// The table of sounds, filled in the inspector of the object holding it. The first one awake
/// becomes the instance and lives across scene loads.
/// </summary>
public class AudioSourceManager : MonoBehaviour
{
    public static AudioSourceManager instance = null;

    public AudioEntry[] audioEntries;

    void Awake()
    {
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
        }
    }

    void OnDestroy()
    {
        if (instance == this)
            instance = null;
    }

    /// <summary>
    /// Returns the first entry named id, or null when there is none.
    /// </summary>
    public AudioEntry getAudioSources(string id)
    {
        if (audioEntries != null)
        {
            foreach (AudioEntry entry in audioEntries)
            {
                if (entry != null && entry.name == id)
                    return entry;
            }
        }
        return null;
    }
}
