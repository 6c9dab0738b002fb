/*
 * Lets a creature target a tile that lies on a straight line from it, along one of the six hex
 * directions, at a step count from minRange to maxRange. Only an empty tile that is free for the
 * owner is accepted. The distance to act comes from the shared buff search and uses the separate
 * range field, not minRange or maxRange.
 */
using RalteNex;
using UnityEngine;

public class ActionTargetingDragonBlack : ActionTargetingBase
{
	public int
        minRange,
        maxRange;

	public int range = -1;

	public ActionTargetingDragonBlack ()
    {
    }

	public override ActionTargetType
	GetTargetType ()
	{
		return ActionTargetType.FreeTile;
	}

	public override ActionTargetCheckInfo
	CheckTarget (FieldTile target)
	{
		// A stack with zero effective speed can target nothing. A tile holding a creature that is
		// not an enemy is rejected here.
		if (owner.GetEffectiveAttributes ().effectiveSpeed == 0 || target.creature && !SingletonBehaviour<BattleScene>.current.IsEnemy (owner, null, target.creature))
			return ActionTargetCheckInfo.None;

		var deltaX = target.tileX - owner.tile.tileX;
		var deltaY = target.tileY - owner.tile.tileY;
		var dir = -1;

		// A direction matches when the delta is a positive whole multiple of it, using integer
		// division. For a direction with x 0 and y -1, deltaX 0 and deltaY -3 give a = 3 steps.
		for (var i = 0; i < 6; i++) {
			if (Utilities.Directions [i].x == 0) {
				if (deltaX != 0)
					continue;

				var a = deltaY / Utilities.Directions [i].y;

				if (a > 0 && minRange <= a && a <= maxRange) {
					dir = i;

					break;
				}
			} else if (Utilities.Directions [i].y == 0) {
				if (deltaY != 0)
					continue;

				var a = deltaX / Utilities.Directions [i].x;

				if (a > 0 && minRange <= a && a <= maxRange) {
					dir = i;

					break;
				}
			} else {
				var a = deltaX / Utilities.Directions [i].x;
				var b = deltaY / Utilities.Directions [i].y;

				// Diagonal directions need both axis ratios to be positive and equal, so the
				// target lies exactly on that line.
				if (a > 0 && b > 0 && a == b && minRange <= a && a <= maxRange) {
					dir = i;

					break;
				}
			}
		}

		if (dir == -1)
			return ActionTargetCheckInfo.None;

		// Enemies pass the first check, but only an empty tile that is free for the owner becomes
		// an Action target.
		if ((target.creature == null) && target.IsFreeFor (owner))
			return ActionTargetCheckInfo.Action;

		return ActionTargetCheckInfo.None;
	}

	public override int GetDistanceToAct (FieldTile tile, out FieldTile from)
	{
		// With the default range of -1, the shared search returns 0 and gives the owner's own
		// tile.
		return ActionTargetingBuff.GetDistanceToAct (owner, tile, range, out from);
	}
}
