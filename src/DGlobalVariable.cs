using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using fastJSON;

/// <summary>
/// Reply to UGlobalVariable, id 910104: field 1 is the dictionary of the server's global variables.
/// Each getter gives the caller's default when the variable is absent.
/// </summary>
public class DGlobalVariable:DMessageBase
{
	public DGlobalVariable():base(920104)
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
	public bool GetBool(string key, bool defaultValue)
	{
		if(m_Data != null && m_Data.Contains(key) && m_Data[key] != null)
		{
			return bool.Parse(m_Data[key].ToString());
		}
		return defaultValue;
	}
	public string GetString(string key, string defaultValue)
	{
		if(m_Data != null && m_Data.Contains(key) && m_Data[key] != null)
		{
			return m_Data[key].ToString();
		}
		return defaultValue;
	}
	public float GetFloat(string key, float defaultValue)
	{
		if(m_Data != null && m_Data.Contains(key) && m_Data[key] != null)
		{
			return Convert.ToSingle(m_Data[key], CultureInfo.InvariantCulture);
		}
		return defaultValue;
	}
	public int GetInt(string key, int defaultValue)
	{
		if(m_Data != null && m_Data.Contains(key) && m_Data[key] != null)
		{
			return Convert.ToInt32(m_Data[key], CultureInfo.InvariantCulture);
		}
		return defaultValue;
	}
	/// <summary>
	/// A successful reply becomes VariableManager's copy of the variables.
	/// </summary>
	public override void HandleResponse()
	{
		if(m_iResult == 0)
		{
			VariableManager.downMessage = this;
		}
	}
}
