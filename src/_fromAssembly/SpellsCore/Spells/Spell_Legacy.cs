/*
 * Provides a spell whose targeting is a single ActionTargetType flag set chosen in the inspector.
 * MarkTarget accepts a tile when the flags allow what is on it, and every legacy spell requires
 * targeting.
 */
using System;
using RalteNex;

public abstract class LegacySpell : Spell
{
	public ActionTargetType targetType;

	public override ActionTargetType GetTargetType()
	{
		return targetType;
	}

	/// <summary>
	/// An empty tile is valid only if the FreeTile flag is set and the tile is free. AnyCreature is
	/// tested by equality, so it matches only when it is the whole value. The ally and enemy flags
	/// also require a player, and are judged by BattleScene relative to owner and player.
	/// </summary>
	public override ActionTargetCheckInfo MarkTarget(FieldTile target, bool retaliation)
	{
		CreatureStack creature = target.creature;
		if (creature == null)
		{
			if ((targetType & ActionTargetType.FreeTile) != 0 && target.IsFreeFor(null))
			{
				return ActionTargetCheckInfo.Action;
			}
			return ActionTargetCheckInfo.None;
		}
		if (targetType == ActionTargetType.AnyCreature)
		{
			return ActionTargetCheckInfo.Action;
		}
		if (player != null && SingletonBehaviour<BattleScene>.current.IsAlly(owner, player, creature) && (targetType & ActionTargetType.Ally) != 0)
		{
			return ActionTargetCheckInfo.Action;
		}
		if (player != null && SingletonBehaviour<BattleScene>.current.IsEnemy(owner, player, creature) && (targetType & ActionTargetType.Enemy) != 0)
		{
			return ActionTargetCheckInfo.Action;
		}
		return ActionTargetCheckInfo.None;
	}

	public override bool RequiresTargeting()
	{
		return true;
	}
}
