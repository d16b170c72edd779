/// <summary>
/// Pickup kinds numbered from 0, with None as the default value.
/// </summary>
public enum PickupType
{
	None,
	Block,
	Star,
	Hammer,
	BonusItem
}
