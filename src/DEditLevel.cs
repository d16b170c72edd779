using UnityEngine;
using fastJSON;

/// <summary>
/// Reply to UEditLevel, id 910711. Field 1 is the edited level as it was uploaded.
/// </summary>
public class DEditLevel:DMessageBase
{
	public DEditLevel():base(920711)
	{
	}
	public int m_iResult
	{
		get { return GetInt(0, data);}
	}
	public string LevelData
	{
		get { return GetString(1, data);}
	}
}
