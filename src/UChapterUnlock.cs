/*
 * Sends a string in slot "0" and an int in slot "1"; the int getter unboxes, so it needs a boxed
 * int there.
 */
using UnityEngine;

public class UChapterUnlock:UMessageBase
{
	public UChapterUnlock():base(910307)
	{
	}
	
	public string m_sChapterName 
	{
		get {return (string)this["0"];}
		set {this["0"] = value;}	
	}
	public int m_iUnlockState 
	{
		get {return (int)this["1"];}
		set {this["1"] = value;}	
	}
}
