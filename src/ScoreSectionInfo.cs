using System.Collections;

/// <summary>
/// One score band between min and max, with its star percentage.
/// </summary>
public class ScoreSectionInfo
{
    public int min;
    public int max;
    public int percentage; //the percentage used to calculate 3,2,1 star achievements
}

//ScoreSectionManager
public class ScoreSectionInfoManager
{
    public static ScoreSectionInfoManager instance;
    public Hashtable ScoreSectionInfoList;
}
