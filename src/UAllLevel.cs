/*
 * Builds a request that carries no payload fields; only the base code is set.
 */
using UnityEngine;

public class UAllLevel:UMessageBase
{
	public UAllLevel():base(910304)
	{	
	}
	
}
