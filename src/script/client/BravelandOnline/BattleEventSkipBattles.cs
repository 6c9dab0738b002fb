/*
 * Battle skipping modes for events: None, Notify or Full.
 */
namespace BravelandOnline
{
	public enum BattleEventSkipBattles
	{
		None,
		Notify,
		Full,
	}
}
