using UnityEngine;

/// <summary>
/// Uses the same id 910702 as ULevel but sends no fields.
/// </summary>
public class URandomLevel:UMessageBase
{
	public URandomLevel():base(910702)
	{
	}
}
