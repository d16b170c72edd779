using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using fastJSON;

/// <summary>
/// Reply to UEditLevelList, id 910712. Field 1 lists the ids of the uploaded edited levels.
/// </summary>
public class DEditLevelList:DMessageBase
{
	public DEditLevelList():base(920712)
	{
	}
	public int m_iResult
	{
		get { return GetInt(0, data);}
	}
	public ArrayList m_Data
	{
		get { return GetArrayList(1, data);}
	}
}
