/*
 * Looks up chapter records in m_ChapterList, where each entry is an ArrayList whose first element
 * is a string-keyed dictionary. GetChapterInfo returns the first dictionary whose "name" equals
 * the key, or null. Init only sets its flag.
 */
using System.Collections;
using System.Collections.Generic;

public class ChapterListMgr
{
    public static ChapterListMgr instance = null;
	public ArrayList m_ChapterList;
    bool bInit = false;
    void Init()
    {
        if (bInit)
            return;
        bInit = true;
    }

    public System.Collections.ArrayList GetChapterList()
    {
        return m_ChapterList;
    }

    public object GetChapterInfo(string sKey)
    {

        Init();
        for (int i = 0; i < m_ChapterList.Count; i++)
        {
            ArrayList al = ((ArrayList)m_ChapterList[i]);
            Dictionary<string, object> rec = al[0] as Dictionary<string,object>;
            // ContainsKey is checked before the cast, so a record without "name" is skipped
            // instead of throwing.
            if (rec.ContainsKey("name") && sKey == (string)rec["name"])
            {
                return rec;
            }
        }
        return null;
    }

}
