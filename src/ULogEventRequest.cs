/*
 * Builds an event-log request with six positional slots, "0" to "5". All of them hold strings
 * except slot "2", which holds an int.
 */
using UnityEngine;

public class ULogEventRequest:UMessageBase
{
	public ULogEventRequest():base(919901)
	{
	}
	
	public string m_sEventID
	{
		get {return (string)this["0"];}	
		set {this["0"] = value;}
	}
	public string m_sLevel
	{
		get {return (string)this["1"];}	
		set {this["1"] = value;}	
	}
	/// <summary>
	/// The getter unboxes, so the slot must hold a boxed int, such as the one this setter stores; a
	/// boxed long would throw InvalidCastException.
	/// </summary>
	public int m_sScore
	{
		get {return (int)this["2"];}
		set {this["2"] = value;}
	}
	public string m_sStar_Num
	{
		get {return (string)this["3"];}	
		set {this["3"] = value;}	
	}
	public string m_sItem_Name
	{
		get {return (string)this["4"];}	
		set {this["4"] = value;}	
	}
	public string m_sThink_Time
	{
		get {return (string)this["5"];}	
		set {this["5"] = value;}	
	}	
}
