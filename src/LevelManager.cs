using System.Collections;

/// <summary>
/// Turns a stage score into experience by the score bands of ScoreSectionInfoManager: the band
/// holding the score (min &lt;= score &lt;= max) pays percentage percent of it. For example a band
/// 0-5999 at 50 gives 2500 for a score of 5000. A score in no band, or no table, gives 0.
/// </summary>
public class LevelManager
{
	private static LevelManager mInstance = null;

	public static LevelManager instance
	{
		get
		{
			if (mInstance == null)
			{
				mInstance = new LevelManager();
			}
			return mInstance;
		}
	}

	private LevelManager()
	{
	}

	public int GetEXP(int score)
	{
		if (ScoreSectionInfoManager.instance == null || ScoreSectionInfoManager.instance.ScoreSectionInfoList == null)
		{
			return 0;
		}

		foreach (DictionaryEntry kv in ScoreSectionInfoManager.instance.ScoreSectionInfoList)
		{
			ScoreSectionInfo section = kv.Value as ScoreSectionInfo;
			if (section != null && score >= section.min && score <= section.max)
			{
				return score * section.percentage / 100;
			}
		}
		return 0;
	}
}
