/*
 * Equipment slots a player item can occupy, from Weapon through Ring.
 */
namespace BravelandOnline.Core
{
	public enum PlayerItemSlot
	{
		Weapon,
		Armor,
		Belt,
		Boots,
		Amulet,
		Ring,
	}
}
