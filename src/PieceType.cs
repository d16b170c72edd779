/// <summary>
/// The direction a puzzle piece or box sends the player, in the order of PuzzleGameD.PieceType.
/// </summary>
public enum PieceType
{
	Up,
	Down,
	Left,
	Right,
	Jump
}
