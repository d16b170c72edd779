/*
 * Keeps named groups of text entries plus a flat override table, and resolves keys to strings for
 * the conversation system. A lookup checks the override table first, then scans the groups and
 * takes the first entry that holds a "text" value. Resolved text can be parsed so that each $Name$
 * token is replaced by the text for Name, which recurses through GetText. Adding a group replaces
 * any group of the same name and then raises OnTextLoaded.
 */
using System;
using System.Collections;
using System.Collections.Generic;

// The conversation system pulls its text data out of this manager.
// The conversation system doesn't know anything about how text is saved or where it's from.
public static class ConversationTextManager
{
	public static LoadingDelegate.VoidDelegate OnTextLoaded;
	/// <summary>
	/// Each value should be a Dictionary&lt;string, object&gt; that maps a key to another
	/// Dictionary&lt;string, object&gt; holding "text"; lookup skips group values of any other
	/// type.
	/// </summary>
	public static Hashtable textGroup = new Hashtable();
	/// <summary>
	/// Values are written as strings by SetOverrideText and cast back to string when read.
	/// </summary>
	public static Dictionary<string, object> OverrideList = new Dictionary<string, object>();
	
	public static void AddTextGroup(string groupName, Dictionary<string, object> dict)
	{
		// A null name or dictionary is ignored, and no event is raised.
		if(groupName == null || dict == null)
		{
			return;
		}
		
		// Hashtable.Add throws on a duplicate key, so the old group is removed first and re-adding
		// a name replaces it.
		if(textGroup.ContainsKey(groupName))
		{
			RemoveTextGroup(groupName);
		}
		
		textGroup.Add(groupName, dict);
		// Raised after every add, for whoever listens.
		if (OnTextLoaded != null) OnTextLoaded();
	}
	
	public static void RemoveTextGroup(string groupName)
	{
		if(textGroup.ContainsKey(groupName))
		{
			textGroup.Remove(groupName);
		}
	}
	
	public static void ClearTextGroup()
	{
		textGroup.Clear();
	}

    public static void ClearOverrideText()
    {
        OverrideList.Clear();
    }

    public static void SetOverrideText(string key, string text)
    {
        if (OverrideList.ContainsKey(key))
        {
            OverrideList[key] = text;
        }
        else
        {
            OverrideList.Add(key, text);
        }
    }

    public static string GetOverrideText(string key)
    {
        if (key != null)
        {
            if (OverrideList.ContainsKey(key))
            {
                return (string)OverrideList[key];
            }
        }
        return null;
    }
	
	/// <summary> This doesn't guarantee a result </summary>	
	/// <param name="doParse">Whether should replace the '$Key$' with the text</param>
	public static string GetTextNoGuarantee(string key, bool doParse = true)
	{
        // Try override version
        string text = GetOverrideText(key);
		
		// Fallback
		if(key != null && text == null)
		{
            if (textGroup != null)
            {
                // Hashtable enumeration order is not defined, so if two groups share a key, which
                // one wins is unspecified.
                foreach (DictionaryEntry entry in textGroup)
                {
                    Dictionary<string, object> dic = entry.Value as Dictionary<string, object>;
                    if (dic != null && dic.ContainsKey(key))
                    {
                        Dictionary<string, object> vDic = (Dictionary<string, object>)dic[key];
                        if (vDic.ContainsKey("text"))
                        {
                            if (doParse)
                            {
                                text = ReplaceString(key, (string)vDic["text"]);
                            }
                            else
                            {
                                text = (string)vDic["text"];
                            }
                        }
                    }

                    // Stops at the first group that produced text; a group that has the key but no
                    // "text" entry leaves text null, and the search continues.
                    if (text != null)
                        break;
                }
            }
		}
        else if (text != null && doParse)
		{
            // Override text is parsed too, so overrides may contain $Name$ tokens.
            text = ReplaceString(key, text);
		}
		
		return text;
	}

    public static string GetText(string sKey, bool doParse = true)
    {
        string text = GetTextNoGuarantee(sKey, doParse);
        if (text != null)
        {
            return text;
        }
        return "[FixMe[" + sKey + "]]";
    }

    /// <summary>
    /// Example: key "A" and text "Hi $B$!" with B resolving to "Bob": startIndex 3, endIndex 5, len
    /// 2, the token "$B$" becomes "Bob", and searchIndex becomes 6, just past the insertion.
    /// </summary>
    private static string ReplaceString(string key, string text)
    {
        // $CharacterNames.BarNoArms$
        int startIndex = -1;
        int endIndex = -1;
        int searchIndex = 0;
        bool jumpOut = false;
        while (!jumpOut)
        {
            startIndex = text.IndexOf("$", searchIndex);
            if (startIndex >= 0)
            {
                endIndex = text.IndexOf("$", startIndex + 1);
                if (endIndex > 0)
                {
                    if (endIndex > startIndex)
                    {
                        int len = endIndex - startIndex;
                        string repaceKey = text.Substring(startIndex, len + 1);
                        string value = text.Substring(startIndex + 1, len - 1);
                        // avoid replacing of itself
                        if (value != key)
                        {
                            string subString = GetText(value);
                            // Only this occurrence is replaced, and the scan resumes after the
                            // inserted text, which is already resolved.
                            text = text.Substring(0, startIndex) + subString + text.Substring(startIndex + repaceKey.Length);
                            searchIndex = startIndex + subString.Length;
                        }
                        else
                        {
                            // A token naming the key being resolved is left in place, and the scan
                            // resumes after its closing '$'.
                            searchIndex = endIndex + 1;
                        }
                    }
                }
                else
                {
                    // An unmatched '$' ends parsing and leaves the rest of the text as it is.
                    jumpOut = true;
                }
            }
            else
            {
                jumpOut = true;
            }
        }
        return text;
    }
}
