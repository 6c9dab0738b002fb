/*
 * Offer states: None, Active, Ended, Rejected or Accepted.
 */
namespace BravelandOnline.Core
{
	public enum OfferStatus
	{
		None,
		Active,
		Ended,
		Rejected,
		Accepted,
	}
}
