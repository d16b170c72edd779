/*
 * Builds a request carrying one string, LevelID, in slot "0".
 */
using UnityEngine;

public class UEditLevel:UMessageBase
{
	public UEditLevel():base(910711)
	{
	}
	public string LevelID 
	{
		get {return (string)this["0"];}
		set {this["0"] = value;}	
	}
}
