/*
 * Declares the event the player fires when a battle ends, passing that battle's scene.
 */
using RalteNex;

namespace BravelandOnline.Core
{
	public partial class Player
	{
		public readonly Event<BattleScene> onBattleEnd = new Event<BattleScene>();
	}
}
