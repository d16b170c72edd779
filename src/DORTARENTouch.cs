using UnityEngine;

/// <summary>
/// One finger as DORTARENControl keeps it across frames. A class, so a handler can set locked
/// on the shared entry to keep the other handlers off that finger until it lifts.
/// </summary>
public class DORTARENTouch
{
	public int fingerId;
	public TouchPhase phase = TouchPhase.Began;
	public Vector2 position = Vector2.zero;
	/// <summary>
	/// Where and when (Time.time) the finger went down.
	/// </summary>
	public Vector2 beginPos = Vector2.zero;
	public float beginTime;
	public bool locked = false;
}
