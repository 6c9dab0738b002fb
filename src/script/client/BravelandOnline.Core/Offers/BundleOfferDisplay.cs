/*
 * How a bundle offer's value is shown: Default, Times or Percent.
 */
namespace BravelandOnline.Core
{
	public enum BundleOfferDisplay
	{
		Default,
		Times,
		Percent,
	}
}
