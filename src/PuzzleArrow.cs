using UnityEngine;

/// <summary>
/// Marks an arrow piece with its type and whether it is used up after one trigger.
/// </summary>
public class PuzzleArrow : MonoBehaviour
{
	public ArrowType m_arrowType = ArrowType.Up;
	public bool m_onceArrow = false;
}
