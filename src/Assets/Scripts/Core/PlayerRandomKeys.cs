namespace BravelandOnline.Core
{
	// Keys of the player's random sequences that have a name (the chests draw with key 4).
	public enum PlayerRandomKeys : uint
	{
		RandomThiefKingBag = 1,
		RandomThiefKingAmulet = 2,
	}
}
