/*
 * Builds a request whose only payload field, slot "0", holds an ArrayList set through
 * m_sFriendList.
 */
using UnityEngine;
using System.Collections;

public class UAllFriendLevelRequest:UMessageBase
{
	public UAllFriendLevelRequest():base(910302)
	{
	
	}
	public ArrayList m_sFriendList
	{
		get {return (ArrayList)this["0"];}	
		set {this["0"] = value;}
	}	
}
