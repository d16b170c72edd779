/*
 * Builds a request with two string fields: m_sParam in slot "0" and m_sPlatform in slot "1".
 */
using UnityEngine;

public class UCdkey:UMessageBase
{
	public UCdkey():base(910801)
	{
	}
	public string m_sParam 
	{
		get {return (string)this["0"];}
		set {this["0"] = value;}	
	}
	public string m_sPlatform 
	{
		get {return (string)this["1"];}
		set {this["1"] = value;}	
	}
}
