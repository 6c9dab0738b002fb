/*
 * Crafting resource kinds: Unknown, ItemResource or Item.
 */
namespace BravelandOnline
{
	public enum CraftingResourceType
	{
		Unknown,
		ItemResource,
		Item,
	}
}
