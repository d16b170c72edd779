/*
 * Holds one grid arrow's scene object and settings; it starts Blocked with arrowID -1.
 */
using UnityEngine;

public class GridArrow {
	
	public GameObject	obj;
	public ArrowType	type 		= ArrowType.Blocked;
	public bool			isOnce		= false;
	public bool			isDefault	= false;
	public int			arrowID		= -1;
}
