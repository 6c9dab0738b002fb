using System.Globalization;

namespace RalteNex
{
	/// <summary>
	/// What the system says about the player: language and country as two-letter codes, empty when it doesn't say.
	/// </summary>
	public class PlatformExtrasData
	{
		public readonly string systemLanguage;
		public readonly string systemCountry;

		public PlatformExtrasData(CultureInfo culture)
		{
			if (string.IsNullOrEmpty(culture.Name))
			{
				systemLanguage = string.Empty;
				systemCountry = string.Empty;
				return;
			}
			systemLanguage = culture.TwoLetterISOLanguageName;
			systemCountry = culture.IsNeutralCulture ? string.Empty : new RegionInfo(culture.Name).TwoLetterISORegionName;
		}
	}
}
