/*
 * Serializable grouping of InfoCreature entries under one creature faction.
 */
using System;

namespace BravelandOnline
{
	[Serializable]
	public struct BigInfoCreature
	{
		public CreatureFaction faction;
		public InfoCreature[] creature;
	}
}
