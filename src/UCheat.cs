/*
 * Builds a request carrying one string, m_sCheat, in slot "0".
 */
using UnityEngine;

public class UCheat:UMessageBase
{
	public UCheat():base(910600)
	{
	}
	
	public string m_sCheat
	{
		get {return (string)this["0"];}	
		set {this["0"] = value;}
	}
}
