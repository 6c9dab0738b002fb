/*
 * Parcel order states: Unknown, Pending, Consumed, Saved and NotSaved.
 */
namespace BravelandOnline.Core
{
	public enum ParcelOrderStatus
	{
		Unknown,
		Pending,
		Consumed,
		Saved,
		NotSaved,
	}
}
