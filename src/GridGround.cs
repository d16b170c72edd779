/*
 * Stores a ground cell's type and scene object, and portalTarget and specialId default to -1.
 */
using UnityEngine;

public class GridGround {
	
	public GroundType	type;
	public GameObject	obj;
	public iVector2		portalTarget = new iVector2(-1, -1);
	public int			specialId = -1;
}
