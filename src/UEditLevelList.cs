using UnityEngine;

/// <summary>
/// Builds a request with no payload fields beyond its base code.
/// </summary>
public class UEditLevelList:UMessageBase
{
	public UEditLevelList():base(910712)
	{
	}
}
