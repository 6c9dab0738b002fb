/*
 * Reference-counted parcel order tracker that exposes its status, its consumed results and a
 * settable notify flag.
 */
using System.Collections.Generic;

namespace BravelandOnline.Core
{
	public interface IParcelOrderChecker : RalteNex.IRefCountObject
	{
		ParcelOrderStatus status { get; }
		List<ParcelConsumedResult> results { get; }
		bool shouldNotify { get; set; }
	}
}
