/// <summary>
/// Stop is -1, then Up, Down, Right, Left are 0 to 3, so casting from ArrowType swaps Left and
/// Right.
/// </summary>
public enum PuzzleDirection
{
	Stop = -1,
	Up,
	Down,
	Right,
	Left
}
