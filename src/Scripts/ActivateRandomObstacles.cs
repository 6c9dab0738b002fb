/*
 * On configuration, keeps exactly one child of the scene's placeables active, chosen at random.
 * The static _lastActive carries the previous pick from one battle scene to the next so the same
 * obstacle is not chosen twice in a row.
 */
using UnityEngine;
using System.Collections;
using PPTech;
using RalteNex;

namespace Braveland
{
	public class ActivateRandomObstacles : BattleSceneScript
	{
		private static int _lastActive = -1;

		protected override IEnumerator OnConfigure()
		{
			Transform obstacles = SingletonBehaviour<BattleScene>.current.placeables;
			if (!obstacles)
				return null;
			
			int count = obstacles.childCount;
			int number;
			// A fresh draw is made on the first run, with at most one child, or when the last
			// index no longer exists.
			if (_lastActive < 0 || count <= 1 || _lastActive >= count)
			{
				number = SingletonBehaviour<BattleScene>.current.random.Range(0, count);
			}
			else
			{
				// Draws from one fewer slot and skips the previous pick. With 4 children and a
				// last pick of 2, a draw of 2 becomes 3, so 2 cannot repeat.
				number = SingletonBehaviour<BattleScene>.current.random.Range(0, count - 1);
				if (number >= _lastActive)
					number++;
			}

			_lastActive = number;

			for (int i = obstacles.childCount - 1; i >= 0; --i)
			{
				obstacles.GetChild(i).gameObject.SetActive(i == number);
			}

			return null;
		}
	}
}
