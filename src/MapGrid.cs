using UnityEngine;

/// <summary>
/// One cell of an editor map: the floor and ground pieces placed on it, each by list index
/// (-1 for none), with its quarter turns and the object spawned for it.
/// </summary>
public class MapGrid
{
	public int floorID = -1;
	public int floorRotate = 0;
	public GameObject floorObject;
	public int groundID = -1;
	public int groundRotate = 0;
	public GameObject groundObject;
}
