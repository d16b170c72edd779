using UnityEngine;
using fastJSON;

/// <summary>
/// Reply to UChargeGooglePlay, id 910404. Field 1 is the ticket id the server opened for the
/// purchase.
/// </summary>
public class DChargeGooglePlay:DMessageBase
{
	public DChargeGooglePlay():base(920404)
	{
	}
	public int m_iResult
	{
		get { return GetInt(0, data);}
	}
	public string m_sTicketId
	{
		get { return GetString(1, data);}
	}
}
