/*
 * Builds a request with a level string in slot "0" and four ints in slots "1" to "4".
 */
using UnityEngine;

public class UStageLevelRequest:UMessageBase
{
	public UStageLevelRequest():base(910301)
	{
	}
	public string m_sLevel 
	{
		get {return (string)this["0"];}
		set {this["0"] = value;}	
	}
	/// <summary>
	/// Each int getter here unboxes, so its slot must hold a boxed int; a stored long would throw
	/// InvalidCastException.
	/// </summary>
	public int m_sScore
	{
		get {return (int)this["1"];}
		set {this["1"] = value;}
	}
	public int m_sStar
	{
		get {return (int)this["2"];}
		set {this["2"] = value;}
	}
	public int m_sExp
	{
		get {return (int)this["3"];}
		set {this["3"] = value;}
	}
	public int m_sCup
	{
		get {return (int)this["4"];}
		set {this["4"] = value;}
	}
}
