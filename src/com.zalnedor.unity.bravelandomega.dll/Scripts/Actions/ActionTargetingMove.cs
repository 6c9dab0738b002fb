/*
 * Accepts a tile as a move target when it has no creature and is free for the owner, optionally
 * limited by a range measured from the owner's tile.
 */
using System;
using UnityEngine;
using RalteNex;

public class ActionTargetingMove : ActionTargetingBase
{
    public int range = -1;
    
    public override ActionTargetType GetTargetType()
    {
        return ActionTargetType.FreeTile;
    }

    public override ActionTargetCheckInfo CheckTarget(FieldTile target)
    {
        // Range only applies when there is an owner. A range of 0 rejects every tile, a negative
        // range means no limit, and a positive range rejects tiles farther away than range.
        if (owner != null)
		{
			if (range == 0)
				return ActionTargetCheckInfo.None;

			if (range > 0)
			{
				var distance = SingletonBehaviour<BattleScene>.current.GetDistance(target.tileX, target.tileY, owner.tile.tileX, owner.tile.tileY, owner);
				if (range >= 0 && distance > range)
					return ActionTargetCheckInfo.None;
			}
		}

        if (!target.creature && target.IsFreeFor(owner))
            return ActionTargetCheckInfo.Action;

        return ActionTargetCheckInfo.None;
    }

    public override int GetDistanceToAct(FieldTile tile, out FieldTile from)
    {
		return ActionTargetingBuff.GetDistanceToAct(owner, tile, range, out from);
    }
}
