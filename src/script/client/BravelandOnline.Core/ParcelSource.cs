/*
 * Where a parcel came from: Unknown or Purchase.
 */
namespace BravelandOnline.Core
{
	public enum ParcelSource
	{
		Unknown,
		Purchase,
	}
}
