/*
 * Builds a request with a string in slot "0" and an IDictionary of options in slot "1", each read
 * back by casting.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class UCheckTicketGooglePlay:UMessageBase
{
	public UCheckTicketGooglePlay():base(910405)
	{	
	}
	
	public string m_sTID 
	{
		get {return (string)this["0"];}
		set {this["0"] = value;}	
	}
	public IDictionary m_sOption 
	{
		get {return (IDictionary)this["1"];}
		set {this["1"] = value;}	
	}
}
