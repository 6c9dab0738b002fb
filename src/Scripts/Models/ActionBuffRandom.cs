/*
 * Picks buff targets at random among living stacks. AppliesTo filters by side and optional
 * creature class, and GetTargets collects the matches, orders them by initiative and removes
 * random entries until at most maxTargets remain. IsAvailable reports whether any living stack
 * qualifies. Subclasses narrow AppliesTo or replace GetTargets.
 */
using System;
using System.Collections.Generic;
using RalteNex;

public class ActionBuffRandom : ActionBuffMass
{
	public ActionTargetSide targetSide;
	public CreatureMetadata[] targetTypes;
	public int maxTargets = 1;

	public override bool IsAvailable()
	{
		if (targetSide == ActionTargetSide.None)
		{
			return false;
		}

		if (!base.IsAvailable())
		{
			return false;
		}

		foreach (CreatureStack cs in SingletonBehaviour<BattleScene>.current.aliveCreatures)
		{
			if (AppliesTo(cs))
			{
				return true;
			}
		}

		return false;
	}

	protected override void GetTargets(List<FieldTile> list)
	{
		if (targetSide == ActionTargetSide.None)
		{
			return;
		}

		foreach (CreatureStack cs in SingletonBehaviour<BattleScene>.current.aliveCreatures)
		{
			if (AppliesTo(cs))
			{
				list.Add(cs.tile);
			}
		}

		// Removing random entries keeps the survivors in initiative order, so hits land in that
		// order.
		list.Sort((a, b) =>
		{
			return BattleScene.CompareCreatureInitiative(a.creature, b.creature);
		});

		// With maxTargets 0 or less the list empties. For example, 5 matches with maxTargets 2
		// loses three random entries.
		while ((list.Count > 0) && (list.Count > maxTargets))
		{
			list.RemoveAt(SingletonBehaviour<BattleScene>.current.random.Range(0, list.Count));
		}
	}

	protected virtual bool AppliesTo(CreatureStack c)
	{
		// Stacks of neutral players never qualify. With targetTypes empty, any class on the chosen
		// side qualifies; otherwise the class name must match one entry.
		if (targetType == ActionTargetType.None)
		{
			return false;
		}

		if (c.player.side == PlayerSide.Neutral)
		{
			return false;
		}

		if (targetSide == ActionTargetSide.Ally && !SingletonBehaviour<BattleScene>.current.IsAlly(owner, player, c))
		{
			return false;
		}

		if (targetSide == ActionTargetSide.Enemy && !SingletonBehaviour<BattleScene>.current.IsEnemy(owner, player, c))
		{
			return false;
		}

		if (targetTypes != null && targetTypes.Length > 0)
		{
			foreach (CreatureMetadata type in targetTypes)
			{
				if (c.creature.metadata.className == type.className)
				{
					return true;
				}
			}

			return false;
		}

		return true;
	}
}
