/*
 * Serializable cost entry that pairs an Item with an amount.
 */
using System;

namespace BravelandOnline
{
	[Serializable]
	public struct ItemCost
	{
		public Item item;
		public int amount;
	}
}
