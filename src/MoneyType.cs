/// <summary>
/// Money kinds numbered 0 to 7 in declared order, with SYSTEM as default.
/// </summary>
public enum MoneyType
{
	SYSTEM,
	CHALLENGE,
	PURCHASE,
	CHAPTER,
	STAGE,
	ENERGY,
	AVATAR,
	SKIPTOKEN
}
