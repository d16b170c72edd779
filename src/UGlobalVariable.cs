using UnityEngine;

/// <summary>
/// Builds a request that carries no fields, only its base code.
/// </summary>
public class UGlobalVariable:UMessageBase
{
	public UGlobalVariable():base(910104)
	{
	
	}
}
