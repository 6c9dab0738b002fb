// Google Play billing stand-in: a product as the store describes it.
namespace RalteNex.GooglePlay.Billing
{
	public class GooglePlayBillingProduct
	{
		public string Id { get; set; }
		public string Title { get; set; }
		public string PriceText { get; set; }
		public double PriceValue { get; set; }
		public string PriceCurrency { get; set; }
	}
}
