/*
 * Builds a request carrying one string, m_sParam, in slot "0".
 */
using UnityEngine;

public class ULogClick:UMessageBase
{
	public ULogClick():base(919903)
	{
	}
	public string m_sParam
	{
		get {return (string)this["0"];}	
		set {this["0"] = value;}	
	}
}
