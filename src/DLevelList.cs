/*
 * Reads a level-list reply whose dictionary at payload index 1 may carry an ExtraChapter settings
 * block, an ExtraStageList and update values. The chapter getters read through
 * m_ExtraChapterSetting and fall back to 0 or an empty string when their own key is absent. The
 * block itself yields null when missing, so it has to be tested before those getters are used.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using fastJSON;

public class DLevelList:DMessageBase
{
	public DLevelList():base(920703)
	{
	}
	public int m_iResult
	{
		get { return GetInt(0, data);}
	}
	public IDictionary m_Data
	{
		get { return GetDictionary(1, data);}
	}
    /// <summary>
    /// Returns null, not an empty dictionary, when the reply has no ExtraChapter entry; the cast
    /// requires that entry to be a dictionary.
    /// </summary>
    public IDictionary m_ExtraChapterSetting
    {
        get {
            if(m_Data.Contains("ExtraChapter"))
            {
                return (IDictionary)m_Data["ExtraChapter"];
            }
            return null;
        }
	}
    public int number
    {
        get
        {
            // Calls Contains on m_ExtraChapterSetting directly, so this getter and the chapter
            // getters after it need ExtraChapter to be present. A missing "number" key gives 0,
            // and a stored 3 gives 3 after int.Parse reads its text.
            if( m_ExtraChapterSetting.Contains("number") )
            {
                return int.Parse(m_ExtraChapterSetting["number"].ToString());
            }
            return 0;
        }
    }
    public string name
    {
        get
        {
            if( m_ExtraChapterSetting.Contains("name") )
            {
                return m_ExtraChapterSetting["name"].ToString();

            }
            return string.Empty;
        }
    }
    public int coin
    {
        get
        {
            if( m_ExtraChapterSetting.Contains("coin") )
            {
                return int.Parse(m_ExtraChapterSetting["coin"].ToString());
            }
            return 0;
        }
    }
    public int difficult
    {
        get
        {
            if( m_ExtraChapterSetting.Contains("difficult") )
            {
                return int.Parse(m_ExtraChapterSetting["difficult"].ToString());
            }
            return 0;
        }
    }
    public int pic
    {
        get
        {
            if( m_ExtraChapterSetting.Contains("pic") )
            {
                return int.Parse(m_ExtraChapterSetting["pic"].ToString());
            }
            return 0;
        }
    }
    public int music
    {
        get
        {
            if( m_ExtraChapterSetting.Contains("music") )
            {
                return int.Parse(m_ExtraChapterSetting["music"].ToString());
            }
            return 0;
        }
    }
    public int newChapter
    {
        get
        {
            if( m_ExtraChapterSetting.Contains("newChapter") )
            {
                return int.Parse(m_ExtraChapterSetting["newChapter"].ToString());
            }
            return 0;
        }
    }    
    public string reward_type
    {
        get
        {
            if( m_ExtraChapterSetting.Contains("reward_type") )
            {
                return m_ExtraChapterSetting["reward_type"].ToString();
            }
            return string.Empty;
        }
    }
    public string reward
    {
        get
        {
            if( m_ExtraChapterSetting.Contains("reward") )
            {
                return m_ExtraChapterSetting["reward"].ToString();
            }
            return string.Empty;
        }
    }
    public int version
    {
        get
        {
            if( m_ExtraChapterSetting.Contains("version") )
            {
                return int.Parse(m_ExtraChapterSetting["version"].ToString());
            }
            return 0;
        }
    }

    /// <summary>
    /// Returns null, not an empty list, when ExtraStageList is absent, so a caller must handle null
    /// before iterating.
    /// </summary>
    public ArrayList GetStageList()
    {
        if( m_Data.Contains("ExtraStageList") )
			return (ArrayList)m_Data["ExtraStageList"];
        return null;
    }
    /// <summary>
    /// Defaults to 0 when the key is absent. It reads m_Data itself, so it needs no ExtraChapter
    /// block.
    /// </summary>
    public int UpdateChapterCount
    {
        get
        {
            if( m_Data.Contains("UpdateChapterCount") )
            {
                return int.Parse( m_Data["UpdateChapterCount"].ToString() );
            }
            return 0;
        }
    }
    public string ContinueUpdated
    {
        get
        {
            // Returns the stored value's text. A stored bool true becomes "True", so the "False"
            // default matches that casing in string comparisons.
            if( m_Data.Contains("ContinueUpdated") )
                return m_Data["ContinueUpdated"].ToString();
            return "False";
        }
    }
}
