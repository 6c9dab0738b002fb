/*
 * How a consumed parcel result is presented: Background, BackgroundPurchase or ForegroundPurchase.
 */
namespace BravelandOnline.Core
{
	public enum ParcelConsumedResultDisplayMode
	{
		Background,
		BackgroundPurchase,
		ForegroundPurchase,
	}
}
