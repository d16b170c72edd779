using Telmeno;

/// <summary>
/// What AnimHandler keeps for each clip: its speed, the time it starts from (0 or less means
/// from the start, or the end when reversed) and the events sent once when it is done.
/// </summary>
public class AnimInfo
{
    public float speed = 1.0f;
    public float startFrom = 0.0f;
    public EventArray eventArray = null;

    public AnimInfo(string clipName)
    {
    }

    public AnimInfo(SetAnimInfo setAnimInfo)
    {
        Set(setAnimInfo);
    }

    /// <summary>
    /// A request without overrideSpeed plays the clip at normal speed again.
    /// </summary>
    public void Set(SetAnimInfo setAnimInfo)
    {
        speed = setAnimInfo.overrideSpeed ? setAnimInfo.speed : 1.0f;
    }
}
