/*
 * Builds a request with strings in slots "0" and "1" and a bool in slot "2"; the bool getter
 * unboxes, so slot "2" must hold a bool.
 */
using UnityEngine;

public class UCheckTicketApple:UMessageBase
{
	public UCheckTicketApple():base(910402)
	{	
	}
	
	public string m_sTID 
	{
		get {return (string)this["0"];}
		set {this["0"] = value;}	
	}
	public string m_sReceipt 
	{
		get {return (string)this["1"];}
		set {this["1"] = value;}	
	}		
	public bool m_bSandbox
	{
		get {return (bool)this["2"];}
		set {this["2"] = value;}	
	}
}
