using UnityEngine;
using fastJSON;

/// <summary>
/// Reply to UAvatar, id 910203. It carries only the result code.
/// </summary>
public class DAvatar:DMessageBase
{
	public DAvatar():base(920203)
	{
	}
	public int m_iResult
	{
		get { return GetInt(0, data);}
	}
}
