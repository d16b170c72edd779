/// <summary>
/// NONE is 0 and PRESS_START is 1, so TOTAL, at 2, counts the entries before it.
/// </summary>
public enum UIState
{
    NONE,
    PRESS_START,
    TOTAL
}
