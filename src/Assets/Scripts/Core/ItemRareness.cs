namespace BravelandOnline.Core
{
	// How far below the player's level a dropped item may be (the level gap a suitable item is drawn with).
	public static class ItemRareness
	{
		public const int Common = 0;
		public const int Uncommon = 3;
		public const int Rare = 4;
	}
}
