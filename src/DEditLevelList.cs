using UnityEngine;
using fastJSON;

/// <summary>
/// Reply to UEditLevelList, id 910712. Its result code tells whether any edited level is on the
/// server; field 1 lists their ids.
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
}
