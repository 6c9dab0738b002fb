/*
 * Spell component that is configured with a spell level and a battle player.
 */
namespace BravelandOnline
{
	public interface ISpellComponent
	{
		void Configure(int level, BattlePlayerBase player);
	}
}
