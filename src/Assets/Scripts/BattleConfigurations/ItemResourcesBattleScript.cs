/*
 * Spreads item-resource drops over enemy creature stacks. When the first eligible enemy stack
 * initializes, the script rolls a drop count and gives each drop to a distinct living CPU unit
 * that has an original index. As stacks initialize, each matching entry is moved from the pending
 * table to the assigned list and becomes an ItemResourceFeature. On the stack's death, that
 * feature adds the reward and plays the icon animation.
 */
using System.Collections.Generic;

using UnityEngine;

using BravelandOnline.Core;


namespace BravelandOnline
{
	public class ItemResourcesBattleScript: BattleSceneScript
	{
		public ItemResourcesConfiguration lootConfig;

		/// <summary>
		/// Key is a unit's original army index and value an item-resource table index; an entry is
		/// consumed once a stack claims it.
		/// </summary>
		List<KeyValuePair<int, int>> _lootTable;
		List<KeyValuePair<CreatureStack, int>> _assignedLoot;


		public override void InitializeCreatureStack(CreatureStack stack)
		{
			if (stack.player.side != PlayerSide.Enemy || !stack.originalIndex.HasValue)
				return;
			
			// A stack that initializes again gets back the drop it already claimed instead of
			// drawing from the table.
			if (_assignedLoot != null)
			{
				for (int i = 0; i < _assignedLoot.Count; i++)
				{
					if (_assignedLoot[i].Key == stack)
					{
						stack.AddEffectToList(new ItemResourceFeature(_assignedLoot[i].Value));
						return;
					}
				}
			}

			if (_lootTable == null)
				LoadLootTable();
			
			if (_lootTable.Count == 0)
				return;
			
			int unitIndex = stack.originalIndex.Value;

			for (int i = 0; i < _lootTable.Count; i++)
			{
				if (_lootTable[i].Key == unitIndex)
				{
					stack.AddEffectToList(new ItemResourceFeature(_lootTable[i].Value));

					if (_assignedLoot == null)
						_assignedLoot = new List<KeyValuePair<CreatureStack, int>>(_lootTable.Count);
					
					_assignedLoot.Add(new KeyValuePair<CreatureStack, int>(stack, _lootTable[i].Value));
					// Removing the entry keeps a second stack with the same original index from
					// also receiving this drop.
					_lootTable.RemoveAt(i);
					
					break;
				}
			}
		}

		void LoadLootTable()
		{
			if (lootConfig == null)
			{
				_lootTable = new List<KeyValuePair<int, int>>();
				return;
			}

			float minItems = Player.current.blessing.UpdateItemResources(lootConfig.minItems), maxItems = Player.current.blessing.UpdateItemResources(lootConfig.maxItems);
			// Bounds pass through the player's blessing first; the float roll is rounded, so for
			// example 2.4 gives 2 drops.
			int lootCount = Mathf.RoundToInt(UnityEngine.Random.Range(minItems, maxItems));
			var units = new List<CreatureStack>(BattleScene.current.cpuPlayer.aliveArmy);

			for (int i = units.Count - 1; i >= 0; i--)
			{
				if (!units[i].originalIndex.HasValue)
					units.RemoveAt(i);
			}

			_lootTable = new List<KeyValuePair<int, int>>(lootCount);

			// Stops when the count runs out, when no eligible units remain, or when GenerateLoot
			// returns -1, so a unit never gets two drops.
			for (; lootCount > 0 && units.Count > 0; lootCount--)
			{
				int resItemIndex = lootConfig.GenerateLoot();

				if (resItemIndex < 0)
					break;
				
				int unitIndex = UnityEngine.Random.Range(0, units.Count);

				_lootTable.Add(new KeyValuePair<int, int>(units[unitIndex].originalIndex.Value, resItemIndex));
				units.RemoveAt(unitIndex);
			}
		}


		class ItemResourceFeature: CreatureFeatureEffect
		{
			int _itemResourceIndex;


			public ItemResourceFeature(int itemResourceIndex)
			{
				_itemResourceIndex = itemResourceIndex;
			}

			public override void OnDeath(CreatureStack killer, ActionBase action, AnimationSequence animationSequence, out bool preventAfterDeath, out AfterDeathHandler afterDeath)
			{
				preventAfterDeath = false;
				afterDeath = delegate(CreatureStack target)
					{
						// The index is set to -1 after the first run, so a repeated death callback
						// grants nothing more.
						if (_itemResourceIndex < 0)
							return;
						
						BattleScene.current.AddReward(new BattleReward()
							{
								itemResource = new ItemResource(Tables.ItemResources[_itemResourceIndex].Id, 1)
							});
						
						AnimationBase anim = AnimationBase.GetAnimation(BattleScene.current.itemResourceAnimationPrototype);

						if (anim)
						{
							PPSprite sprite;

							if (sprite = anim.GetComponentInChildren<PPSprite>())
								sprite.Play(Tables.ItemResources[_itemResourceIndex].Icon);

							animationSequence.Play(anim, target, target.tile);
						}
					
						_itemResourceIndex = -1;
					};
			}
		}
	}
}
