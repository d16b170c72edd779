/*
 * Reads a player-info reply's dictionary at payload index 1 through three lookups. Each lookup
 * checks Contains first and returns an empty string, 0 or null when its key is missing.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using fastJSON;

public class DPlayerInfoResponse:DMessageBase
{	
	public DPlayerInfoResponse():base(920202)
	{
	}
	public int m_iResult {
		get {return GetInt(0, data);}
	}
	public IDictionary m_Data {
		get { return GetDictionary(1, data);}
	}
	public string GetCurrentLevel()
	{
		if(m_Data.Contains("current_level"))
		{
			return m_Data["current_level"].ToString();
		}
		return string.Empty;
	}
	public int GetExp()
	{
		if(m_Data.Contains("exp"))
		{
			return int.Parse( m_Data["exp"].ToString() );
		}
		return 0;
	}
	public IDictionary GetAvatar()
	{
		if(m_Data.Contains("avatar"))
		{
			return (IDictionary)m_Data["avatar"];
		}
		return null;
	}
}
