/*
 * Kinds of item a parcel can deliver, numbered from None at 0 through CreaturePlayer at 16.
 */
namespace BravelandOnline.Core
{
	public enum ParcelItemType
	{
		None,
		Diamonds,
		Gold,
		Chest,
		Creature,
		CreaturePercent,
		Scroll,
		Item,
		ItemResources,
		Spell,
		ItemAmulet,
		SuitableItem,
		Blessing,
		Skin,
		ChestResources,
		ChestRandom,
		CreaturePlayer,
	}
}
