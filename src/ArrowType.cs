/// <summary>
/// Directions take 0 to 3 and Jump takes 4, while Blocked and Empty use negative values.
/// </summary>
public enum ArrowType
{
	Blocked = -2,
	Empty = -1,
	Up = 0,
	Down = 1,
	Left = 2,
	Right = 3,
	Jump = 4
}
