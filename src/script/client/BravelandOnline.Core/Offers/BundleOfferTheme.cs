/*
 * Themes a bundle offer can use, from Default through League.
 */
namespace BravelandOnline.Core
{
	public enum BundleOfferTheme
	{
		Default,
		Holiday,
		Christmas,
		NewYear,
		Halloween,
		King,
		League,
	}
}
