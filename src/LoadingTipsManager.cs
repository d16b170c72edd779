using System.Collections;

/// <summary>
/// One loading-screen tip: the text key of its line in the text table.
/// </summary>
public class LoadingTipsInfo
{
	public string textKey;
}

public class LoadingTipsManager
{
	public static LoadingTipsManager instance = null;

	public Hashtable LoadingTipsList;

	/// <summary>
	/// A tip picked at random, or null when the table is empty.
	/// </summary>
	public LoadingTipsInfo RandomLoadingTips
	{
		get
		{
			if (LoadingTipsList == null || LoadingTipsList.Count == 0)
			{
				return null;
			}

			int rand = UnityEngine.Random.Range(0, LoadingTipsList.Count);
			int i = 0;
			foreach (DictionaryEntry de in LoadingTipsList)
			{
				if (i == rand)
				{
					return de.Value as LoadingTipsInfo;
				}
				i++;
			}
			return null;
		}
	}
}
