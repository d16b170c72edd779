/*
 * Builds a request with an ArrayList in slot "0" and a level string in slot "1", each read back by
 * casting.
 */
using UnityEngine;
using System.Collections;

public class ULevelRankRequest:UMessageBase
{
	public ULevelRankRequest():base(910303)
	{
	}
	public ArrayList m_sFriendList
	{
		get {return (ArrayList)this["0"];}	
		set {this["0"] = value;}	
	}
	public string m_sLevel 
	{
		get {return (string)this["1"];}
		set {this["1"] = value;}	
	}
}
