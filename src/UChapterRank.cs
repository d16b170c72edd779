/*
 * Builds a request holding an ArrayList in slot "0" and a chapter string in slot "1", each read
 * back by casting.
 */
using UnityEngine;
using System.Collections;

public class UChapterRank:UMessageBase
{
	public UChapterRank():base(910308)
	{	
	}
	
	public ArrayList m_sFriendList
	{
		get {return (ArrayList)this["0"];}	
		set {this["0"] = value;}
	}
	public string m_sChapter
	{
		get {return (string)this["1"];}	
		set {this["1"] = value;}
	}
}
