/*
 * Internal record of start, consumed and free mana counters, start and end diamond counters,
 * per-refill lists of diamonds and mana, and a cheatRefill flag.
 */
using System.Collections.Generic;

namespace BravelandOnline
{
	struct PvpBattleManaCheating
	{
		public int diamondsStart;
		public int diamondsEnd;
		public int manaStart;
		public int consumedMana;
		public int freeMana;
		public List< int > refillDiamonds;
		public List< int > refillMana;
		public bool cheatRefill;
	}
}
