/*
 * Auto battle result: a victory flag, gold, xp and a list of item resources.
 */
using System.Collections.Generic;
using BravelandOnline.Core;

namespace BravelandOnline
{
	public struct AutoBattleReward
	{
		public bool victory;
		public int gold;
		public int xp;
		public List<ItemResource> itemResources;
	}
}
