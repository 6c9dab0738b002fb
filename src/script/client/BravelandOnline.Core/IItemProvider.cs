/*
 * Looks up the item equipped in a given player item slot.
 */
namespace BravelandOnline.Core
{
	public interface IItemProvider
	{
		IPlayerItemData GetEquippedItem(PlayerItemSlot slot);
	}
}
