using System;
using System.Collections;

/// <summary>
/// Unlock state of chapters and stages, read from the save slot's UNLOCK records and the level
/// table. Clearing a chapter's last stage records the next chapter (UNLOCK[chapter]), which makes
/// it unlockable; unlocking it by friends, stars or coins records UNLOCK[chapter + "Lock"], which
/// opens it. The first chapter, the one no other chapter leads to, is open from the start.
/// </summary>
public class CheckUnlock
{
	public const int STATE_LOCKED = 0;
	public const int STATE_UNLOCKABLE = 1;
	public const int STATE_NOT_COMPLETE = 2;

	private static CheckUnlock m_instance = null;
	public static CheckUnlock instance
	{
		get
		{
			if (m_instance == null)
			{
				m_instance = new CheckUnlock();
			}
			return m_instance;
		}
	}

	/// <summary>
	/// 0 locked, 1 reached but still to unlock, 2 open.
	/// </summary>
	public int Chapter(string chapterName)
	{
		if (IsUnlocked(chapterName + "Lock") || IsFirstChapter(chapterName))
			return STATE_NOT_COMPLETE;
		if (IsUnlocked(chapterName))
			return STATE_UNLOCKABLE;
		return STATE_LOCKED;
	}

	/// <summary>
	/// A stage can be played once it is recorded as unlocked, or when it is the first stage of an
	/// open chapter. A stage that is not enabled in the level table stays locked.
	/// </summary>
	public bool Stage(string stageName)
	{
		LevelInfo info = LevelInfoManager.instance.GetLevelInfo(stageName);
		if (info == null || info.Enable != "TRUE")
			return false;
		if (IsUnlocked(stageName))
			return true;
		return info.Stage == 1 && Chapter(info.Chapter) == STATE_NOT_COMPLETE;
	}

	bool IsUnlocked(string key)
	{
		return Convert.ToInt32(SaveSlot.instance.GetData(SaveSlot.savetype.UNLOCK, key, 0)) != 0;
	}

	bool IsFirstChapter(string chapterName)
	{
		if (LevelInfoManager.instance.GetChapterInfo(chapterName) == null)
			return false;
		foreach (DictionaryEntry kv in LevelInfoManager.instance.GetSatgeMap())
		{
			LevelInfo info = kv.Value as LevelInfo;
			if (info != null && info.NextChapter == chapterName && info.Chapter != chapterName)
				return false;
		}
		return true;
	}
}
