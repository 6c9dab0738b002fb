/*
 * Replaces the clicked target. Among living creatures hostile to the clicked creature, it picks at
 * random, using the battle's random source, one of those with the lowest level, skipping any of
 * class CyclopsStone. If no other candidate exists, a CyclopsStone enemy found during the scan
 * becomes the target. A tile without a creature is left unchanged.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using RalteNex;

public class ActionRangedGoblinSling : ActionRanged
{
	private List<CreatureStack> _possibleTargets;

	private const string ExtraEnemyName = "CyclopsStone";

	private CreatureStack _extraEnemy;

	protected override void ProcessTarget(ref FieldTile target)
	{
		CreatureStack creature = target.creature;
		if (!creature)
		{
			return;
		}
		if (this._possibleTargets == null)
		{
			this._possibleTargets = new List<CreatureStack>();
		}
		else
		{
			this._possibleTargets.Clear();
		}
		List<CreatureStack> aliveCreatures = SingletonBehaviour<BattleScene>.current.aliveCreatures;
		int num = -1;
		// Keeps only the lowest level seen: a lower level clears the list, and an equal one adds
		// to it. For example, levels 3, 1, 2, 1 leave both level-1 creatures.
		for (int i = 0; i < aliveCreatures.Count; i++)
		{
			if (!aliveCreatures[i].isDead)
			{
				if (SingletonBehaviour<BattleScene>.current.IsEnemy(creature, null, aliveCreatures[i], null))
				{
					if (aliveCreatures[i].creature.metadata.className == "CyclopsStone")
					{
						this._extraEnemy = aliveCreatures[i];
					}
					else if (num == -1 || (int)aliveCreatures[i].creature.metadata.level <= num)
					{
						if (num == (int)aliveCreatures[i].creature.metadata.level)
						{
							this._possibleTargets.Add(aliveCreatures[i]);
						}
						else
						{
							this._possibleTargets.Clear();
							this._possibleTargets.Add(aliveCreatures[i]);
							num = (int)aliveCreatures[i].creature.metadata.level;
						}
					}
				}
			}
		}
		if (this._possibleTargets.Count > 0)
		{
			int index = SingletonBehaviour<BattleScene>.current.random.Range(0, this._possibleTargets.Count);
			target = this._possibleTargets[index].tile;
		}
		else if (this._extraEnemy != null)
		{
			target = this._extraEnemy.tile;
		}
	}
}
