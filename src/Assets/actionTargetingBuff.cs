/*
 * Targeting for buff-like actions, whose valid targets come from the targetType flags and an
 * optional range. CheckTarget applies the range limit by hex distance, then accepts free tiles,
 * any creature, allies or enemies as the flags allow. The static GetDistanceToAct, which other
 * targetings also call, floods outward from the target to mark every tile within range. It then
 * searches breadth-first from the stack for the nearest marked tile the stack can stand on.
 * Creature tiles whose creature is immune to the action get a cannot-target accent, and touching
 * them shows a popup.
 */
using RalteNex;
using UnityEngine;

public class ActionTargetingBuff : ActionTargetingBase
{
	public ActionTargetType
        targetType;

	/// <summary>
	/// A negative range means unlimited. Zero means the stack must stand on the tile itself.
	/// </summary>
	public int range = -1;

	public ActionTargetingBuff ()
    {
    }

	public override ActionTargetType
	GetTargetType ()
	{
		return targetType;
	}

	public override ActionTargetCheckInfo
	CheckTarget (FieldTile target)
	{
		var cr = target.creature;
		// The owner's player, when set, takes precedence over the player of the targeting.
		var checkPlayer = player;

		if (owner != null) {
			if (owner.player)
				checkPlayer = owner.player;
			if (range >= 0) {
				var dist = BattleScene.current.GetDistance (target.tileX, target.tileY, owner.tile.tileX, owner.tile.tileY, null);

				if (range >= 0 && dist > range)
					return ActionTargetCheckInfo.None;
			}
		}

		if (cr == null) {
			// targetType is tested as bit flags, so one value can allow free tiles together with
			// creature kinds.
			if ((targetType & ActionTargetType.FreeTile) != 0 && target.IsFreeFor (null))
				return ActionTargetCheckInfo.Action;

			return ActionTargetCheckInfo.None;
		}

		if (targetType == ActionTargetType.AnyCreature)
			return ActionTargetCheckInfo.Action;

		// With no player to compare against, ally and enemy creatures are never accepted.
		if (checkPlayer != null && BattleScene.current.IsAlly (owner, checkPlayer, cr) && (targetType & ActionTargetType.Ally) != 0)
			return ActionTargetCheckInfo.Action;

		if (checkPlayer != null && BattleScene.current.IsEnemy (owner, checkPlayer, cr) && (targetType & ActionTargetType.Enemy) != 0)
			return ActionTargetCheckInfo.Action;

		return ActionTargetCheckInfo.None;
	}

	public override int GetDistanceToAct (FieldTile tile, out FieldTile from)
	{
		return GetDistanceToAct (owner, tile, range, out from);
	}

	public static int
	GetDistanceToAct (CreatureStack stack, FieldTile tile, int range, out FieldTile from)
	{
		// Unlimited range, or a stack already on the tile, needs no movement.
		if (range < 0 || stack.tile == tile) {
			from = stack != null ? stack.tile : null;
			return 0;
		}

		// For range 0, the tile must be free for the stack's creature. The scene's path distance
		// is returned, and int.MaxValue from it becomes -1 for unreachable.
		if (range == 0) {
			if (!tile.IsFreeForCreature (stack.creature)) {
				from = null;
				return -1;
			}

			var dist = BattleScene.current.GetDistance (stack.tile.index, tile.index, stack);
			if (dist == int.MaxValue)
				dist = -1;

			from = dist >= 0 ? tile : null;

			return dist;
		}

		var scene = BattleScene.current;
		var map = scene.AcquireUtilityMap ();

		// Distances from the target are stored as -d-2, so -2 is the target itself, -3 is one step
		// away, and any negative value marks a tile as visited.
		map.map [tile.tileX, tile.tileY].value = -2;
		map.queue.Enqueue (new IntVector2 (tile.tileX, tile.tileY));

		while (map.queue.Count > 0) {
			var index = map.queue.Dequeue ();
			// Decodes the current tile's distance and adds one for its neighbours. A value of -3
			// (distance 1) gives dist 2.
			var dist = -map.map [index.x, index.y].value - 2 + 1;

			for (var i = 0; i < 6; i++) {
				var newIndex = index + Utilities.Directions [i];
				var newTile = scene.field.GetTileAtIndex (newIndex);

				if (newTile == null || map.map [newIndex.x, newIndex.y].value < 0)
					continue;

				map.map [newIndex.x, newIndex.y].value = -dist - 2;

				// The flood ignores passability. A tile at distance dist only spreads further
				// while dist + 1 is within range, so exactly the tiles up to range are marked.
				if (range >= dist + 1)
					map.queue.Enqueue (newIndex);
			}
		}

		var stackTile = stack.tile;
		var stackSpot = map.map [stackTile.tileX, stackTile.tileY].value;
		var curDist = -1;

		// A stack already inside the marked area can act without moving.
		if (stackSpot < -1) {
			from = stackTile;
			curDist = 0;
		} else {
			from = null;

			map.map [stackTile.tileX, stackTile.tileY].marked = true;
			map.map [stackTile.tileX, stackTile.tileY].value = 0;
			map.queue.Enqueue (new IntVector2 (stackTile.tileX, stackTile.tileY));

			while (curDist == -1 && map.queue.Count > 0) {
				var index = map.queue.Dequeue ();

				for (var i = 0; i < 6; i++) {
					var newIndex = index + Utilities.Directions [i];
					var newTile = scene.field.GetTileAtIndex (newIndex);

					if (newTile == null || map.map [newIndex.x, newIndex.y].marked || !stack.creature.CanPassThroughTile (newTile))
						continue;

					stackSpot = map.map [newIndex.x, newIndex.y].value;

					// A tile that still holds a negative range mark and is free for the stack ends
					// the search. The step count is the parent's count plus one.
					if (stackSpot < -1 && newTile.IsFreeFor (stack)) {
						curDist = map.map [index.x, index.y].value + 1;
						from = newTile;

						break;
					}

					map.map [newIndex.x, newIndex.y].marked = true;
					// Passed-over tiles get a non-negative step count, which replaces any range
					// mark they had.
					map.map [newIndex.x, newIndex.y].value = map.map [index.x, index.y].value + 1;

					map.queue.Enqueue (newIndex);
				}
			}
		}

		// The pooled map is returned. A result of -1 means no standing tile in range was
		// reachable.
		scene.ReleaseUtilityMap (map);

		return curDist;
	}

	public override void
	StartWaitingState (WaitingForPlayerActionState state)
	{
		var field = BattleScene.current.field;

		// No perimeter is drawn without an owner, for unlimited or zero range, or when the range
		// reaches both field dimensions.
		if (!owner || range <= 0 || range >= field.rows && range >= field.columns)
			return;

		state.BuildPerimeter (owner.tile.index, range);
	}

	public override bool
	ModifyTileAccent (FieldTile tile, ActionTargetCheckInfo check, ref FieldTileAccent accent)
	{
		if (base.ModifyTileAccent (tile, check, ref accent))
			return true;

		var targetCrea = tile.creature;
		var checkTargetInfo = CheckTarget (tile);

		if (targetCrea == null || checkTargetInfo == 0)
			return false;

		// Only a creature tile that passes CheckTarget gets the immunity test. Empty tiles keep
		// the accent they were given.
		if (action != null && action.FilterTarget (tile) == ActionFilterTargetReason.Immunity) {
			accent = FieldTileAccent.CantTarget;

			return true;
		}

		return false;
	}

	public override bool
	ProcessTouch (FieldTile tile)
	{
		if (base.ProcessTouch (tile))
			return true;

		var targetCrea = tile.creature;
		var checkTargetInfo = CheckTarget (tile);

		if (targetCrea == null || checkTargetInfo == 0)
			return false;

		if (action != null && action.FilterTarget (tile) == ActionFilterTargetReason.Immunity) {
			// Returning true after the popup consumes the touch.
			AlertPopup.Create (Localization.GetMessage ("ActionTargetingBuff.SpellResistance"));

			return true;
		}

		return false;
	}
}
