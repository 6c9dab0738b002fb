/*
 * In-app purchase phases, from Started through Finished.
 */
namespace BravelandOnline
{
	public enum IapPurchasePhase
	{
		Started,
		ArmingOffer,
		Purchasing,
		Authorizing,
		Finished,
	}
}
