/*
 * Offer show modes: None, Once, Daily and City.
 */
namespace BravelandOnline.Core
{
	public enum OfferShowMode 
	{
		None,
		Once,
		Daily,
		City,
	}
}
