/*
 * Answer for buying with gold directly: Yes, No, or Unknown as the zero default.
 */
namespace BravelandOnline
{
	public enum GoldBuyDirectlyResult
	{
		Unknown,
		Yes,
		No,
	}
}
