using UnityEngine;
using fastJSON;

/// <summary>
/// Reply to UCheckTicketApple, id 910402. The result code tells whether the ticket was accepted.
/// </summary>
public class DCheckTicketApple:DMessageBase
{
	public DCheckTicketApple():base(920402)
	{
	}
	public int m_iResult
	{
		get { return GetInt(0, data);}
	}
}
