using UnityEngine;
using fastJSON;

/// <summary>
/// Reply to UChargeApple, id 910401. Field 1 is the ticket id the server opened for the purchase.
/// </summary>
public class DChargeApple:DMessageBase
{
	public DChargeApple():base(920401)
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
