/*
 * Builds a request carrying one IDictionary in payload slot "0" through m_dData.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class UAvatar:UMessageBase
{
	public UAvatar():base(910203)
	{
	}
	
	public IDictionary m_dData 
	{
		get {return (IDictionary)this["0"];}
		set {this["0"] = value;}	
	}
}
