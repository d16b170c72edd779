/// <summary>
/// A request to AnimHandler.SetAnim: the clip, its cross-fade time and, with overrideSpeed, the
/// speed it plays at (negative plays it backwards).
/// </summary>
public class SetAnimInfo
{
    public string clipName;
    public float xfadeTime = 0.3f;
    public bool overrideSpeed = false;
    public float speed = 1.0f;

    public SetAnimInfo(string clipName)
    {
        this.clipName = clipName;
    }
}
