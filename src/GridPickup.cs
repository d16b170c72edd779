/*
 * Holds a pickup's scene object, which starts null, and its type, which starts as Block.
 */
using UnityEngine;

public class GridPickup {
	
	public GameObject	obj 	= null;
	public PickupType	type	= PickupType.Block;
}
