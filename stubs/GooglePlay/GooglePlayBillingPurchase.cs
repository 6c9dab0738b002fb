// Google Play billing stand-in: a purchase as the store reports it.
namespace RalteNex.GooglePlay.Billing
{
	public class GooglePlayBillingPurchase
	{
		public string ProductId { get; set; }
		public string PurchaseData { get; set; }
		public string PurchaseSignature { get; set; }
		public string PurchaseToken { get; set; }
		public bool IsApplied { get; set; }
		public bool IsConsumed { get; set; }
	}
}
