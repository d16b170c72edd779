/*
 * Builds a request whose only field is an ArrayList in slot "0".
 */
using UnityEngine;
using System.Collections;

public class UExtraRank:UMessageBase
{
	public UExtraRank():base(910309)
	{	
	}
	
	public ArrayList m_sFriendList
	{
		get {return (ArrayList)this["0"];}	
		set {this["0"] = value;}
	}
}
