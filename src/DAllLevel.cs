using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using fastJSON;

/// <summary>
/// Reply to UAllLevel, id 910304. Field 1 lists the player's level records ("level", "score",
/// "star", "exp", "cup"); field 2 lists the unlock records ("chapter", "unlock_state").
/// </summary>
public class DAllLevel:DMessageBase
{
	public DAllLevel():base(920304)
	{
	}
	public int m_iloginResult
	{
		get { return GetInt(0, data);}
	}
	public ArrayList m_Data
	{
		get { return GetArrayList(1, data);}
	}
	public ArrayList m_ChapterUnlockData
	{
		get { return GetArrayList(2, data);}
	}
}
