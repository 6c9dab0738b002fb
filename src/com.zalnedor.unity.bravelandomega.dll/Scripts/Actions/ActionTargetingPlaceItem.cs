/*
 * Accepts a tile with no creature that is free for the configured Placeable item, within range of
 * the owner's tile when there is an owner.
 */
using System;
using UnityEngine;
using RalteNex;

public class ActionTargetingPlaceItem : ActionTargetingBase
{
	public Placeable item;
	public int range = -1;
	
	public override ActionTargetType GetTargetType()
	{
		return ActionTargetType.FreeTile;
	}
	
	public override ActionTargetCheckInfo CheckTarget(FieldTile target)
	{
		if (owner != null)
		{
			// A range of 0 rejects every tile, and a negative range skips the distance test.
			// Without an owner, no range applies at all.
			if (range == 0)
				return ActionTargetCheckInfo.None;

			if (range > 0)
			{
				var distance = SingletonBehaviour<BattleScene>.current.GetDistance(target.tileX, target.tileY, owner.tile.tileX, owner.tile.tileY,  null);
				if (range >= 0 && distance > range)
					return ActionTargetCheckInfo.None;
			}
		}
		
		var stack = target.creature;
		if (stack == null)
		{
			if (target.IsFreeFor(item))
				return ActionTargetCheckInfo.Action;
			else
				return ActionTargetCheckInfo.None;
		}
		else
			return ActionTargetCheckInfo.None;
	}
	
	public override int GetDistanceToAct(FieldTile tile, out FieldTile from)
	{
		return ActionTargetingBuff.GetDistanceToAct(owner, tile, range, out from);
	}
}
