using UnityEngine;
using fastJSON;

/// <summary>
/// Reply to UCheat, id 910600. The result code tells whether the command changed the server's data.
/// </summary>
public class DCheat:DMessageBase
{
	public DCheat():base(920600)
	{
	}
	public int m_iResult
	{
		get { return GetInt(0, data);}
	}
}
