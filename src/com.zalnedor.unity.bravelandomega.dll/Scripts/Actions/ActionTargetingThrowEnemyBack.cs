/*
 * Targets enemy creatures within range of the owner's tile and highlights valid ones with the
 * Enemy accent. Range 0 disables the action, and without an owner any enemy tile passes.
 */
using UnityEngine;
using RalteNex;

public class ActionTargetingThrowEnemyBack : ActionTargetingBase
{
	public int range;

	public override bool ModifyTileAccent(FieldTile tile, ActionTargetCheckInfo check, ref FieldTileAccent accent)
	{
		if (check == ActionTargetCheckInfo.Action)
		{
			accent = FieldTileAccent.Enemy;
			return true;
		}
		return false;
	}

	public override ActionTargetType GetTargetType()
	{
		return ActionTargetType.Enemy;
	}

	public override int GetDistanceToAct(FieldTile tile, out FieldTile from)
	{
		return ActionTargetingBuff.GetDistanceToAct(owner, tile, range, out from);
	}

	public override ActionTargetCheckInfo CheckTarget(FieldTile target)
	{
		if (!SingletonBehaviour<BattleScene>.current.IsEnemy(owner, null, target.creature) || range == 0)
			return ActionTargetCheckInfo.None;

		if (owner != null)
		{
			var distance = SingletonBehaviour<BattleScene>.current.GetDistance(target.tileX, target.tileY, owner.tile.tileX, owner.tile.tileY, null);
			// Range is inclusive: with range 2, an enemy two steps away returns Action. Hint is
			// returned only when the tile has no creature.
			if (distance <= range)
				return target.creature != null ? ActionTargetCheckInfo.Action : ActionTargetCheckInfo.Hint;
			return ActionTargetCheckInfo.None;
		}
		else
			return ActionTargetCheckInfo.Action;
	}
}
