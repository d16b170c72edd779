/*
 * Pairs an element type with its scene object, and specialId defaults to -1.
 */
using UnityEngine;

public class GridElement {
	
	public ElementType type;
	public GameObject obj;
	public int		specialId = -1;
}
