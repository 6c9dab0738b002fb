using System;
using System.Collections.Generic;

namespace RalteNex
{
	/// <summary>
	/// Scratch space for searches over the battle field: a cell per tile and a queue of tile indices.
	/// </summary>
	public class UtilityMap
	{
		public readonly UtilityTile[,] map;
		public readonly Queue<IntVector2> queue = new Queue<IntVector2>();

		public UtilityMap(int width, int height)
		{
			map = new UtilityTile[width, height];
		}

		/// <summary>Unmarks every cell, zeroes values and flags, and empties the queue.</summary>
		public void Clear()
		{
			Array.Clear(map, 0, map.Length);
			queue.Clear();
		}
	}
}
