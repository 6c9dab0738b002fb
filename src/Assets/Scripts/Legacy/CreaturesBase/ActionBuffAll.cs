/*
 * A mass buff whose targets are all alive creatures that pass AppliesTo: a side filter relative to
 * the acting player plus an optional whitelist of creature classes. IsAvailable also requires at
 * least one such creature, and GetTargets hands the same selection to the mass base as tiles.
 */
using System.Collections.Generic;
using RalteNex;

public class ActionBuffAll : ActionBuffMass
{
	public ActionTargetSide targetSide;
	public CreatureMetadata[] targetTypes;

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
		var stacks = SingletonBehaviour<BattleScene>.current.aliveCreatures;
		foreach (var c in stacks)
		{
			if (AppliesTo(c))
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
		var stacks = SingletonBehaviour<BattleScene>.current.aliveCreatures;
		foreach (var c in stacks)
		{
			if (AppliesTo(c))
			{
				list.Add(c.tile);
			}
		}
	}

	/// <summary>
	/// Rejects a None targetType and neutral stacks, and checks sides without an owner stack. When
	/// targetTypes is non-empty, only a creature whose metadata className matches an entry passes;
	/// a null or empty list accepts any creature.
	/// </summary>
	private bool AppliesTo(CreatureStack c)
	{
		if (targetType == ActionTargetType.None)
		{
			return false;
		}
		if (c.player.side == PlayerSide.Neutral)
		{
			return false;
		}
		if (targetSide == ActionTargetSide.Ally && !SingletonBehaviour<BattleScene>.current.IsAlly(null, player, c, c.player))
		{
			return false;
		}
		if (targetSide == ActionTargetSide.Enemy && !SingletonBehaviour<BattleScene>.current.IsEnemy(null, player, c, c.player))
		{
			return false;
		}
		if (targetTypes != null && targetTypes.Length > 0)
		{
			foreach (var t in targetTypes)
			{
				if (c.creature.metadata.className == t.className)
				{
					return true;
				}
			}
			return false;
		}
		return true;
	}
}
