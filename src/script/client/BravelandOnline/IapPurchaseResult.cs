/*
 * In-app purchase outcomes, with Unknown as the zero default, including cancel, deferred and
 * waiting.
 */
namespace BravelandOnline
{
	public enum IapPurchaseResult
	{
		Unknown,
		OfferError,
		UserCanceled,
		PlatformError,
		Deferred,
		Completed,
		Error,
		Waiting,
	}
}
