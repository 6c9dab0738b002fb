/*
 * Adventure battle kinds: None at zero, then story, dungeon variants, restricted squad and
 * survival.
 */
namespace BravelandOnline
{
	public enum AdventureBattleType
	{
		None,
		Story,
		Dungeon,
		RandomDungeon,
		FactionDungeon,
		RestrictedSquad,
		Survival,
	}
}
