using UnityEngine;
using fastJSON;

/// <summary>
/// Reply to UCheckTicketGooglePlay, id 910405. The result code tells whether the ticket was
/// accepted.
/// </summary>
public class DCheckTicketGooglePlay:DMessageBase
{
	public DCheckTicketGooglePlay():base(920405)
	{
	}
	public int m_iResult
	{
		get { return GetInt(0, data);}
	}
}
