using UnityEngine;

/// <summary>
/// Builds a request with no payload fields, passing only its code to the base.
/// </summary>
public class UAnnouncement:UMessageBase
{
	public UAnnouncement():base(910103)
	{
	}
	
}
