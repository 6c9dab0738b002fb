/*
 * In-app product data: id, title, price text, numeric price and currency.
 */
namespace BravelandOnline
{
	public struct IapProduct
	{
		public string Id;
		public string Title;
		public string PriceText;
		public double PriceValue;
		public string PriceCurrency;
	}
}
