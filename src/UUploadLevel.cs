/*
 * Builds an upload request with chapter and stage name strings in slots "0" and "1", an
 * IDictionary in slot "2" and ints in slots "3" and "4".
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class UUploadLevel:UMessageBase
{
	public UUploadLevel():base(910704)
	{
	}
	
	public string m_sChapterName 
	{
		get {return (string)this["0"];}
		set {this["0"] = value;}	
	}
	public string m_sStageName 
	{
		get {return (string)this["1"];}
		set {this["1"] = value;}	
	}
	public IDictionary m_dData 
	{
		get {return (IDictionary)this["2"];}
		set {this["2"] = value;}	
	}
	/// <summary>
	/// Both int getters unbox, so slots "3" and "4" must hold boxed ints, as their setters store.
	/// </summary>
	public int m_iGold 
	{
		get {return (int)this["3"];}
		set {this["3"] = value;}	
	}
	public int m_iDifficulty 
	{
		get {return (int)this["4"];}
		set {this["4"] = value;}	
	}
}
