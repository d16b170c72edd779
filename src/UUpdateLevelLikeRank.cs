/*
 * Builds a request with a level string in slot "0" and an int in slot "1"; the int getter unboxes.
 */
using UnityEngine;

public class UUpdateLevelLikeRank:UMessageBase
{
	public UUpdateLevelLikeRank():base(910306)
	{	
	}
	
	public string m_sLevel
	{
		get {return (string)this["0"];}	
		set {this["0"] = value;}	
	}
	public int m_iLikerank
	{
		get {return (int)this["1"];}	
		set {this["1"] = value;}
	}
}
