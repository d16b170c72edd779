using UnityEngine;

/// <summary>
/// Sends no fields.
/// </summary>
public class URandomLevel:UMessageBase
{
	public URandomLevel():base(910701)
	{
	}
}
