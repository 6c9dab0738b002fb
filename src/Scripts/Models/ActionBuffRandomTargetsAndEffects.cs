/*
 * Applies one randomly chosen effect from items to each of up to maxTargets random stacks.
 * Eligibility replaces the inherited filter: with no targetTypes, a stack must match faction and
 * have a level from minLevel to maxLevel inclusive; otherwise its class name must match. Unlike
 * the inherited versions, GetTargets does not sort by initiative, and Apply runs no damage or
 * effects array.
 */
using System.Collections.Generic;
using RalteNex;

public class ActionBuffRandomTargetsAndEffects : ActionBuffRandom
{
	public ActionEffect[] items;
	public int minLevel;
	public int maxLevel;
	public CreatureFaction faction;

	private int _currentItem;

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

	protected override void Apply(FieldTile target)
	{
		// Weighted roll: the successPercent values are summed, and a number drawn from 0 up to
		// that sum selects the first item whose running total reaches it. For example, weights 30
		// and 70 total 100; a roll of 45 exceeds 30 but falls within 100, so item 1 is chosen.
		int num = 0;

		for (int i = 0; i < items.Length; i++)
		{
			num += items[i].successPercent;
		}

		float rand = SingletonBehaviour<BattleScene>.current.random.Range(0, num);

		num = 0;
		// _currentItem is set on every pass, so a roll beyond every running total leaves the last
		// item selected.
		_currentItem = 0;

		for (int i = 0; i < items.Length; i++)
		{
			_currentItem = i;

			num += items[i].successPercent;

			if (rand <= num)
			{
				break;
			}
		}

		items[_currentItem].Apply(player, target.creature, owner != null ? owner.count : 1, animationSequence);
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

		// Random entries are removed until at most maxTargets remain; the survivors keep the order
		// of aliveCreatures.
		while ((list.Count > 0) && (list.Count > maxTargets))
		{
			list.RemoveAt(SingletonBehaviour<BattleScene>.current.random.Range(0, list.Count));
		}
	}

	protected override bool AppliesTo(CreatureStack c)
	{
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

		// Faction and level are checked only when no targetTypes are set; a class list bypasses
		// them entirely.
		if (targetTypes == null || targetTypes.Length == 0)
		{
			if (faction != c.creature.metadata.faction)
			{
				return false;
			}

			if (minLevel > c.creature.metadata.level || maxLevel < c.creature.metadata.level)
			{
				return false;
			}

			return true;
		}

		foreach (CreatureMetadata type in targetTypes)
		{
			if (c.creature.metadata.className == type.className)
			{
				return true;
			}
		}

		return false;
	}
}
