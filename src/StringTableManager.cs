/*
 * Returns the string stored under an integer key in a shared hashtable, or an empty string when
 * the key is absent.
 */
using System.Collections;
using UnityEngine;

public class StringTableManager
{
    public Hashtable stringTable;
    public static StringTableManager instance;
    public StringTableManager()
    {
    }
    public string getString(int index)
    {
        if (stringTable.ContainsKey(index))
        {
            return (string)stringTable[index];
        }
        return string.Empty;
    }
}
