/*
 * Builds a request with a platform string in slot "0", a table name string in slot "1" and an
 * ArrayList of parameters in slot "2".
 */
using UnityEngine;
using System.Collections;

public class ULogSync:UMessageBase
{
	public ULogSync():base(919902)
	{
	}
	
	public string m_sPlatform
	{
		get {return (string)this["0"];}	
		set {this["0"] = value;}	
	}
	public string m_sTableName
	{
		get {return (string)this["1"];}	
		set {this["1"] = value;}	
	}
	public ArrayList m_sParams
	{
		get {return (ArrayList)this["2"];}	
		set {this["2"] = value;}
	}
}
