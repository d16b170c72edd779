/// <summary>
/// The languages the text tables ship in. ByDevice picks one from the device language at start.
/// </summary>
public enum Language
{
	ByDevice,
	CHINESE,
	CHINESE_SIMP,
	ENGLISH,
	FRENCH,
	GERMAN,
	ITALIAN,
	PORTUGUESE,
	SPANISH,
	JAPANESE,
	KOREAN,
	RUSSIAN
}
