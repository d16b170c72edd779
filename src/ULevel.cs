/*
 * Builds a request with a bool in slot "0" and a stage name string in slot "1"; the bool getter
 * unboxes.
 */
using UnityEngine;

public class ULevel:UMessageBase
{
	public ULevel():base(910702)
	{
	
	}
	public bool m_sMode
	{
		get {return (bool)this["0"];}	
		set {this["0"] = value;}	
	}
	public string stageName 
	{
		get {return (string)this["1"];}
		set {this["1"] = value;}	
	}
}
