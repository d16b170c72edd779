/*
 * Builds a request with two strings: m_sSystem in slot "0" and m_sParam in slot "1".
 */
using UnityEngine;

public class UGiftSystem:UMessageBase
{
	public UGiftSystem():base(910102)
	{
	}
	public string m_sSystem 
	{
		get {return (string)this["0"];}
		set {this["0"] = value;}	
	}
	public string m_sParam 
	{
		get {return (string)this["1"];}
		set {this["1"] = value;}	
	}
}
