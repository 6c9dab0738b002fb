/*
 * Decides which free tiles a placing action may target, limited by a step range from the owner's
 * tile. CheckTarget judges one tile, while FillTargets collects every valid tile. Subclasses
 * choose, through GetCreature, the creature that must fit each tile.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using RalteNex;

public abstract class ActionTargetingPlaceBase : ActionTargetingBase
{
	/// <summary>
	/// Negative means unlimited, zero disables targeting, positive caps the step distance.
	/// </summary>
	public int range = -1;
	
	public override ActionTargetType GetTargetType()
	{
		return ActionTargetType.FreeTile;
	}
	
	public override ActionTargetCheckInfo CheckTarget(FieldTile target)
	{
		// Without an owner, range is not checked at all.
		if (owner != null)
		{
			if (range == 0)
				return ActionTargetCheckInfo.None;

			if (range > 0)
			{
				var distance = SingletonBehaviour<BattleScene>.current.GetDistance(target.tileX, target.tileY, owner.tile.tileX, owner.tile.tileY, null);
				if (range >= 0 && distance > range)
					return ActionTargetCheckInfo.None;
			}
		}
		
		var stack = target.creature;
		if (stack == null)
		{
			var creature = GetCreature(target);
			if (target.IsFreeForCreature(creature))
				return ActionTargetCheckInfo.Action;
			else
				return ActionTargetCheckInfo.None;
		}
		else
		{
			return ActionTargetCheckInfo.None;
		}
	}

	public override void FillTargets(List<FieldTile> targets)
	{
		if (range == 0)
			return;

		var field = SingletonBehaviour<Field>.current;
		FieldTile from = null;
		if (owner)
		from = owner.tile;

		// Without an owner, the current stack's tile serves as origin.
		if (!from && SingletonBehaviour<BattleScene>.current.currentStack)
			from = SingletonBehaviour<BattleScene>.current.currentStack.tile;

		if (!from || range < 0)
		{
			foreach (var tile in field)
			{
				var creature = GetCreature(tile);
				if (tile.IsFreeForCreature(creature))
					targets.Add(tile);
			}
			return;
		}

		var utilMap = SingletonBehaviour<BattleScene>.current.AcquireUtilityMap();

		// Breadth-first walk from the origin, which is marked first and so never listed; it passes
		// through occupied tiles too. With range 2, tiles at distance 1 and 2 are listed, but only
		// distance-1 tiles are expanded.
		utilMap.map[from.tileX, from.tileY].value = 0;
		utilMap.map[from.tileX, from.tileY].marked = true;
		utilMap.queue.Enqueue(from.index);
		while (utilMap.queue.Count > 0)
		{
			var index = utilMap.queue.Dequeue();
			var iv = utilMap.map[index.x, index.y].value + 1;
			for (int i = 0; i < 6; ++i)
			{
				var ni = index + Utilities.Directions[i];
				var t = field.GetTileAtIndex(ni);

				if (!t || utilMap.map[ni.x, ni.y].marked)
					continue;

				utilMap.map[ni.x, ni.y].marked = true;
				utilMap.map[ni.x, ni.y].value = iv;

				if (iv < range)
					utilMap.queue.Enqueue(ni);

				var creature = GetCreature(t);
				if (t.IsFreeForCreature(creature))
					targets.Add(t);
			}
		}

		// Returns the pooled map for reuse.
		SingletonBehaviour<BattleScene>.current.ReleaseUtilityMap(utilMap);
	}

	public override int GetDistanceToAct(FieldTile tile, out FieldTile from)
	{
		return ActionTargetingBuff.GetDistanceToAct(owner, tile, range, out from);
	}

	public abstract Creature GetCreature(FieldTile target);
}
