/// <summary>
/// A fade in progress on one clip: the weight it moves to and the seconds left to get there.
/// </summary>
public class CrossFadeData
{
    public float time;
    public float targetWeight;
}
