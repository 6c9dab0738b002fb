/*
 * Shop callback with a single Refresh method.
 */
namespace BravelandOnline
{
	public interface IShopDelegate
	{
		void Refresh();
	}
}
