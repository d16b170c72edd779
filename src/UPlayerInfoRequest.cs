using UnityEngine;

/// <summary>
/// Builds a request that has no payload fields, only its base code.
/// </summary>
public class UPlayerInfoRequest:UMessageBase
{
	public UPlayerInfoRequest():base(910202)
	{
		
	}
}
