/// <summary>
/// Values follow declared order, so DAY_30 is 7: the day count lives only in the name.
/// </summary>
public enum LocalNotifiType
{
	DEFAULT,
	ENERGY_FARM_FULL,
	ENERGY_SPRITE_FULL,
	DAY_1,
	DAY_3,
	DAY_7,
	DAY_14,
	DAY_30
}
