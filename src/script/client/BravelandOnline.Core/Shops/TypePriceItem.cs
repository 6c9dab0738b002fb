/*
 * Price kinds with fixed values 0 to 6; the discount prices come first.
 */
namespace BravelandOnline.Core
{
	public enum TypePriceItem
	{
		DiamondDiscountPrice = 0,
		GoldDiscountPrice = 1,
		DiamondPrice = 2,
		GoldPrice = 3,
		Purchase = 4,
		DynamicDiamondPrice = 5,
		DynamicGoldPrice = 6,
	};
}
