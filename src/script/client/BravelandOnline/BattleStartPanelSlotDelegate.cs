/*
 * Callback that takes a slot index, writes a BattleSlotConfiguration to its out parameter and
 * returns a bool.
 */
namespace BravelandOnline
{
	public delegate bool BattleStartPanelSlotDelegate( int index, out BattleSlotConfiguration slot );
}
