/*
 * On each round number divisible by shufflePeriod, fades the screen, moves all living creatures to
 * random tiles and fades back. Candidate tiles are the free tiles, judged for the first living
 * creature, plus every living stack's current tile, so there are at least as many tiles as stacks.
 * Each chosen tile is removed from the pool, so no two stacks share one.
 */
using System.Collections;
using System;
using System.Collections.Generic;
using PPTech;
using UnityEngine;
using RalteNex;

namespace BravelandOnline
{
	public class DungeonSurvivalShuffleBattleScript : BattleSceneScript 
	{
		[NonSerialized]
		public int shufflePeriod;

		List<FieldTile> _availableTiles;
		AnimatedFader _fader;

		protected override IEnumerator OnStartRound() 
		{
			if (SingletonBehaviour<BattleScene>.current.currentRound % shufflePeriod != 0)
				yield break;

			if (_availableTiles == null)
				_availableTiles = new List<FieldTile>();
			else
				_availableTiles.Clear();

			if (_fader == null)
				_fader = AnimatedFader.Create(transform.position.z - 0.01f);
			_fader.Show(1f);

			yield return new WaitForSeconds (0.5f);

			Field field = SingletonBehaviour<BattleScene>.current.field;
			
			var stacks = SingletonBehaviour<BattleScene>.current.aliveCreatures;
			for (int i = 0; i < field.tilesWidth; i++)
			{
				for (int j = 0; j < field.tilesHeight; j++)
				{
					var tile = field.GetTileAtIndex(i, j);
					if (tile == null || !tile.IsFreeForCreature(stacks[0].creature)) continue;
					_availableTiles.Add(tile);
				}
			}

			for (var i = 0; i < stacks.Count; i++)
			{
				_availableTiles.Add(stacks[i].tile);
			}

			_availableTiles.Shuffle();

			for(int i = 0; i < stacks.Count; ++i) {
				var stack = stacks[i];
				int index = UnityEngine.Random.Range(0, _availableTiles.Count);

				stack.SetPosition(_availableTiles[index].transform.position);
				_availableTiles[index].AttachStack(stack);

				_availableTiles.RemoveAt(index);
			}

			_fader.Hide ();

			yield return new WaitForSeconds (0.5f);
		}
	}
}
