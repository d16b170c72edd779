/*
 * Builds a request with a string in slot "0", an untyped object in slot "1" that is returned
 * without a cast, and a string in slot "2".
 */
using UnityEngine;

public class USystem:UMessageBase
{
	public USystem():base(910101)
	{
	}
	
	public string m_sSystem 
	{
		get {return (string)this["0"];}
		set {this["0"] = value;}	
	}
	public object m_sParam 
	{
		get {return this["1"];}
		set {this["1"] = value;}	
	}
	public string m_sPlatform
	{
		get { return (string)this["2"]; }
		set { this["2"] = value; }
	}
}
