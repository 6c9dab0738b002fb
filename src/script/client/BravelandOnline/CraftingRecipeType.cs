/*
 * Crafting recipe kinds: Unknown, the equipment slot kinds and ItemResource.
 */
namespace BravelandOnline
{
	public enum CraftingRecipeType
	{
		Unknown,
		Weapon,
		Armor,
		Belt,
		Boots,
		ItemResource,
		Amulet,
		Ring,
	};
}
