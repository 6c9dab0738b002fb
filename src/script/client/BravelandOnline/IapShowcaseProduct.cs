/*
 * Showcase entry that wraps an IapProduct with base and bonus values and an availability flag.
 */
namespace BravelandOnline
{
	public struct IapShowcaseProduct
	{
		public string Id;
		public IapProduct Product;
		public int BaseValue;
		public int BonusValue;
		public bool IsAvailable;
	}
}
