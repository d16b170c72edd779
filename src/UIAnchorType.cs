/// <summary>
/// Anchor kinds 0 to 3, where UI_ANCHOR_NONE is zero and the default.
/// </summary>
public enum UIAnchorType
{
    UI_ANCHOR_NONE,
    UI_ANCHOR_TOP,
    UI_ANCHOR_CENTER,
    UI_ANCHOR_BOTTOM
}
