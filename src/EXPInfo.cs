/// <summary>
/// Record of a level number with the EXP amounts EXPInfoManager compares against.
/// </summary>
public class EXPInfo
{
    public int level;
    public int levelEXP;
    public int totalLevelEXP;
}
