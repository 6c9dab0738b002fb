/*
 * How a diamonds offer's value is shown: Default, Times or Percent.
 */
namespace BravelandOnline.Core
{
	public enum DiamondsOfferDisplay
	{
		Default,
		Times,
		Percent,
	}
}
