/*
 * Builds debug strings from nested ArrayList, string[] and IDictionary values by recursing into
 * each container type; scalars are written through ToString inside quotes.
 */
using UnityEngine;
using System.Collections;

public class ContainerToString{

    /// <summary>
    /// Scalars print as index:"value" separated by ", ". Nested containers are appended with no
    /// separator, and string[] rows end with a newline. Example: [1, "x"] gives [0:"1", 1:"x"].
    /// </summary>
    public static string getArrayContent(ArrayList data)
    {
        string content = "[";
        for (int i = 0; i < data.Count; i ++)
        {
            if (data[i] is ArrayList)
            {
                content += ContainerToString.getArrayContent((ArrayList)data[i]);
            }
            else if (data[i] is string[])
            {
                content += ContainerToString.getStringArrayContent((string[])data[i]) + "\n";
            }
            else if (data[i] is IDictionary)
            {
                content += ContainerToString.getDictionaryContent((IDictionary)data[i]);
            }
            else
            {
                content += ("" + i + ":");
                content += "\"" + data[i].ToString() + "\"";

                if (i != data.Count - 1)
                {
                    content += ", ";
                }
            }
        }


        content += "]";
        return content;
    }

    public static string getStringArrayContent(string[] data)
    {
        string content = string.Empty;

        for (int i = 0; i < data.Length; i ++)
        {
            content += data[i].ToString();

            if (i != (data.Length - 1))
            {
                content += ", ";
            }
        }

        return content;
    }

    public static string getDictionaryContent(IDictionary data)
    {
        // Every entry is followed by ", " and the last two characters are cut afterwards; an empty
        // dictionary skips the cut and yields {}. Nested dictionaries are rendered recursively and
        // wrapped in quotes like plain values.
        string content = "{";
        foreach (DictionaryEntry entry in data)
        {
            if (entry.Value is IDictionary)
            {   
                content += entry.Key + ":"+"\""+getDictionaryContent((IDictionary)entry.Value)+"\"";
            }
            else
            {
                content += entry.Key + ":"+"\""+entry.Value+"\"";
            }
            content += ", ";
        }

        if (data.Count >= 1)
            content = content.Remove(content.Length - 2, 2);
        content += "}";
        return content;
    }
    public static bool DictionaryContentExist( IDictionary dic , string key){
        // True only when dic is non-null, holds key and that key's value is non-null; a present
        // key with a null value also logs an error.
        if (dic != null && dic.Contains(key))
        {
            if (dic[key]==null)
            {
                Debug.LogError("Dictionary contains key:" + key + " with null value!");
                return false;
            }

            return true;
        }
        return false;
    
    }
}
