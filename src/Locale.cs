using System.Globalization;

/// <summary>
/// Region settings of the device.
/// </summary>
public class Locale
{
	/// <summary>
	/// The two-letter country code of the device region, such as "CN" or "TW".
	/// </summary>
	public static string getAndroidCountryCode()
	{
		return RegionInfo.CurrentRegion.TwoLetterISORegionName.ToUpperInvariant();
	}
}
