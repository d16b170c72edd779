/*
 * Builds a request whose single string m_sPid sits in slot "0".
 */
using UnityEngine;

public class UChargeGooglePlay:UMessageBase
{
	public UChargeGooglePlay():base(910404)
	{	
	}
	
	public string m_sPid
	{
		get {return (string)this["0"];}	
		set {this["0"] = value;}
	}
}
