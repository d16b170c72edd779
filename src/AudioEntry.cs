/// <summary>
/// One sound: the id it is asked for by, the resource path of its clip and the volume it plays at.
/// </summary>
[System.Serializable]
public class AudioEntry
{
    public string name;
    public string filePath;
    public float volume = 1.0f;
}
