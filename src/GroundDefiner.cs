/*
 * Holds a tile's inspector-set ground type and arrow-blocking flag.
 */
using UnityEngine;

public class GroundDefiner : MonoBehaviour {
	public bool blockArrow = false;
	public GroundType groundType = GroundType.Normal;
}
