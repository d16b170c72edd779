/*
 * Builds a request from four strings in payload slots "0" to "3", in the order m_sMachine_ID,
 * m_sFB_ID, m_sSaveSlot_ID and m_sPlatform.
 */
using UnityEngine;

public class ULogin:UMessageBase
{
	public ULogin():base(910201)
	{
	}
	
	public string m_sMachine_ID 
	{
		get {return (string)this["0"];}
		set {this["0"] = value;}	
	}
	public string m_sFB_ID 
	{
		get {return (string)this["1"];}
		set {this["1"] = value;}	
	}
	public string m_sSaveSlot_ID 
	{
		get {return (string)this["2"];}
		set {this["2"] = value;}	
	}
	public string m_sPlatform 
	{
		get {return (string)this["3"];}
		set {this["3"] = value;}	
	}
}
