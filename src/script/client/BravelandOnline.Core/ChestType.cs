/*
 * Chest kinds, numbered 0 to 12 in declaration order, with PremiumWithLegend last at 12.
 */
namespace BravelandOnline.Core
{
	public enum ChestType
	{
		Free,
		Normal,
		LevelUp,
		PremiumSmall,
		Premium,
		Clan,
		Duel,
		RandomTiny,
		RandomSmall,
		RandomAverage,
		RandomLarge,
		RandomHuge,

		PremiumWithLegend,
	}
}
