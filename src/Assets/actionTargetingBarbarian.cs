/*
 * Handles a charge at an enemy along a straight run in one of the six hex directions. CheckTarget
 * accepts an enemy up to maxRange + 1 steps away, or a free landing tile from minRange to maxRange
 * steps away, when every tile in between is passable. GetDistanceToAct first sets flag 0 on a
 * pooled scene utility map for each tile from which a charge would reach the target. It then
 * searches breadth-first from the owner's tile for the nearest flagged tile the owner can stand
 * on, and returns the number of steps.
 */
using RalteNex;
using UnityEngine;
using BravelandOnline;
using LitJson;

public class ActionTargetingBarbarian : ActionTargetingBase
{
	public int range;
	public int minRange, maxRange;

	public ActionTargetingBarbarian ()
    {
    }

	public override ActionTargetType
	GetTargetType ()
	{
		return ActionTargetType.Enemy;
	}

	public override int
	GetDistanceToAct (FieldTile tile, out FieldTile from)
	{
		var scene = BattleScene.current;
		var map = scene.AcquireUtilityMap ();
		var tilesCount = 0;

		// Walks outward from the target in each direction and flags the tiles from which a
		// straight charge back would reach it.
		for (var i = 0; i < 6; i++) {
			var index = tile.index;
			var current = scene.field.GetTileAtIndex (index);


			// When another creature occupies the target, the walk starts one step out. That
			// neighbour must be free for the owner, or be the owner's own tile, or this direction
			// is dropped.
			if (tile.creature != null && owner.tile != tile) {
				index += Utilities.Directions [i];
				current = scene.field.GetTileAtIndex (index);

				if (current == null || (owner.tile != current && !current.IsFreeForCreature (owner.creature)))
					continue;
			}

			for (var j = 1; j <= maxRange; j++) {
				index += Utilities.Directions [i];
				current = scene.field.GetTileAtIndex (index);

				// Reaching the owner's tile means it can charge from where it stands, so it needs
				// no movement.
				if (current == owner.tile) {
					from = owner.tile;
					return 0;
				}

				// A run stops at the field edge or at the first tile the owner cannot pass
				// through.
				if (current == null || !owner.creature.CanPassThroughTile (current))
					break;

				map.map [current.tileX, current.tileY].SetFlag (0, true);
				tilesCount++;
			}
		}

		// No flagged tile in any direction means the target cannot be reached by a charge.
		if (tilesCount == 0) {
			from = null;
			return -1;
		}

		from = null;

		var curDist = -1;
		var start = owner.tile.index;

		// The search stores the step count from the owner in value and uses marked to avoid
		// visiting a tile twice.
		map.map [start.x, start.y].value = 0;
		map.queue.Enqueue (start);

		while (curDist == -1 && map.queue.Count > 0) {
			var index = map.queue.Dequeue ();
			var dist = map.map [index.x, index.y].value + 1;

			for (var i = 0; i < 6; i++) {
				var newIndex = index + Utilities.Directions [i];
				var newTile = scene.field.GetTileAtIndex (newIndex);

				if (newTile == null || map.map [newIndex.x, newIndex.y].marked || !owner.creature.CanPassThroughTile (newTile))
					continue;

				// The first flagged tile that is free for the owner is the nearest charge start.
				// Breaking here also ends the while loop, because curDist is set.
				if (map.map [newIndex.x, newIndex.y].GetFlag (0) && newTile.IsFreeForCreature (owner.creature)) {
					from = newTile;
					curDist = dist;

					break;
				}

				map.queue.Enqueue (newIndex);
				map.map [newIndex.x, newIndex.y].marked = true;
				map.map [newIndex.x, newIndex.y].value = dist;
			}
		}

		// The pooled map goes back to the scene. A result of -1 means no start tile was reachable.
		scene.ReleaseUtilityMap (map);

		return curDist;
	}

	public override ActionTargetCheckInfo
	CheckTarget (FieldTile target)
	{
		if (owner.GetEffectiveAttributes ().effectiveSpeed == 0 || target.creature && !SingletonBehaviour<BattleScene>.current.IsEnemy (owner, null, target.creature))
			return ActionTargetCheckInfo.None;

		var deltaX = target.tileX - owner.tile.tileX;
		var deltaY = target.tileY - owner.tile.tileY;
		var dir = -1;
		// This local shadows the range field and holds the step count found for the matched
		// direction.
		var range = -1;

		for (var i = 0; i < 6; i++) {
			if (Utilities.Directions [i].x == 0) {
				if (deltaX != 0)
					continue;

				var a = deltaY / Utilities.Directions [i].y;

				// The extra step lets an enemy stand one tile beyond the farthest landing tile.
				// Landing tiles are held to maxRange further down.
				if (a > 0 && minRange <= a && a <= maxRange + 1) {
					dir = i;
					range = a;

					break;
				}
			} else if (Utilities.Directions [i].y == 0) {
				if (deltaY != 0)
					continue;

				var a = deltaX / Utilities.Directions [i].x;

				if (a > 0 && minRange <= a && a <= maxRange + 1) {
					dir = i;
					range = a;

					break;
				}
			} else {
				var a = deltaX / Utilities.Directions [i].x;
				var b = deltaY / Utilities.Directions [i].y;

				if (a > 0 && b > 0 && a == b && minRange <= a && a <= maxRange + 1) {
					dir = i;
					range = a;

					break;
				}
			}
		}

		if (dir == -1)
			return ActionTargetCheckInfo.None;

		var x = owner.tile.tileX;
		var y = owner.tile.tileY;

		// Steps from the owner toward the target and stops before the target itself. Any missing
		// or impassable tile in between blocks the charge.
		while (x != target.tileX || y != target.tileY) {
			x += Utilities.Directions [dir].x;
			y += Utilities.Directions [dir].y;

			if (x == target.tileX && y == target.tileY)
				break;

			var cur = target.field.GetTileAtIndex (x, y);

			if (cur == null || !owner.creature.CanPassThroughTile (cur))
				return ActionTargetCheckInfo.None;
		}

		// Any creature still here is an enemy. An enemy is accepted from two steps on, so an
		// adjacent enemy does not count as a charge target.
		if (range > 1 && target.creature != null)
			return ActionTargetCheckInfo.Action;

		// An empty landing tile must be free for the owner and within the normal range.
		if (target.IsFreeForCreature (owner.creature) && range >= minRange && range <= maxRange)
			return ActionTargetCheckInfo.Action;

		return ActionTargetCheckInfo.None;
	}

	public override bool
	ModifyTileAccent (FieldTile tile, ActionTargetCheckInfo check, ref FieldTileAccent accent)
	{
		// Empty tiles that can be charged to get the target-tile accent. Creature tiles keep the
		// accent they were given.
		if (check == ActionTargetCheckInfo.Action && tile.creature == null) {
			accent = FieldTileAccent.TargetTile;

			return true;
		}

		return false;
	}
}
