/// <summary>
/// TELMENO_TOTAL equals the number of entries before it, so it can size arrays or bound loops.
/// </summary>
public enum TelmenoTestEnum
{
	TELMENO_01,
	TELMENO_02,
	TELMENO_03,
	TELMENO_TOTAL
}
