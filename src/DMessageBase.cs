using UnityEngine;
using System;
using System.Collections;

/// <summary>
/// Base of every server reply. MessageDispatcher builds the registered subclass and sets data to
/// the reply's list: field 0 is the result code, the rest is what the message carries.
/// </summary>
public class DMessageBase
{
	protected int m_iMessageID;
	public ArrayList data;

	public DMessageBase(int messageID)
	{
		m_iMessageID = messageID;
	}

	/// <summary>
	/// Accepts a number of any type or its text. A missing field gives -1, which is no result code.
	/// </summary>
	public int GetInt(int index, ArrayList data)
	{
		if (data == null || index >= data.Count || data[index] == null)
		{
			return -1;
		}
		return Convert.ToInt32(data[index]);
	}

	/// <summary>
	/// Null when the field is missing.
	/// </summary>
	public string GetString(int index, ArrayList data)
	{
		if (data == null || index >= data.Count || data[index] == null)
		{
			return null;
		}
		return data[index].ToString();
	}

	/// <summary>
	/// Null when the field is missing or not a dictionary.
	/// </summary>
	public IDictionary GetDictionary(int index, ArrayList data)
	{
		if (data == null || index >= data.Count)
		{
			return null;
		}
		return data[index] as IDictionary;
	}

	/// <summary>
	/// Null when the field is missing or not a list.
	/// </summary>
	public ArrayList GetArrayList(int index, ArrayList data)
	{
		if (data == null || index >= data.Count)
		{
			return null;
		}
		return data[index] as ArrayList;
	}

	/// <summary>
	/// Called by ServerSessionUpdate for replies it has no branch for; a reply that acts on itself
	/// overrides it.
	/// </summary>
	public virtual void HandleResponse()
	{
	}
}
