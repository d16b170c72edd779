/*
 * Builds a request with three strings in slots "0" to "2": m_sFromFB, m_sToFB and m_sRequestID.
 */
using UnityEngine;

public class USendNotifications:UMessageBase
{
	public USendNotifications():base(910501)
	{
	}
	public string m_sFromFB
	{
		get {return (string)this["0"];}	
		set {this["0"] = value;}	
	}
	public string m_sToFB
	{
		get {return (string)this["1"];}	
		set {this["1"] = value;}	
	}
	public string m_sRequestID 
	{
		get {return (string)this["2"];}
		set {this["2"] = value;}	
	}
}
