using UnityEngine;

/// <summary>
/// Marks a pickup on the board with its type.
/// </summary>
public class PickupDefiner : MonoBehaviour {
	public PickupType pickupType;
}
