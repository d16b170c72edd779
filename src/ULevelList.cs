/*
 * Builds a request with a bool in slot "0" and an IDictionary in slot "1". m_sMode's getter
 * unboxes, so a bool must be stored there first.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ULevelList:UMessageBase
{
	public ULevelList():base(910703)
	{
	}
	public bool m_sMode
	{
		get {return (bool)this["0"];}	
		set {this["0"] = value;}	
	}
	public IDictionary m_dData 
	{
		get {return (IDictionary)this["1"];}
		set {this["1"] = value;}	
	}
}
