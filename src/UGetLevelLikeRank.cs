/*
 * Builds a request with two strings: m_sAcc in slot "0" and m_sLevel in slot "1".
 */
using UnityEngine;

public class UGetLevelLikeRank:UMessageBase
{
	public UGetLevelLikeRank():base(910305)
	{	
	}
	
	public string m_sAcc
	{
		get {return (string)this["0"];}	
		set {this["0"] = value;}
	}
	public string m_sLevel
	{
		get {return (string)this["1"];}	
		set {this["1"] = value;}
	}
}
