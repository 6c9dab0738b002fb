/*
 * Rejects summoned creatures, and any creature for which no tile enumerated from the target tile
 * is free. Empty tiles keep the base result.
 */
using RalteNex;
using UnityEngine;

public class ActionTargetingBuffPhantom : ActionTargetingBuff
{
	public ActionTargetingBuffPhantom ()
    {
    }

	public override ActionTargetCheckInfo
	CheckTarget (FieldTile target)
	{
		var info = base.CheckTarget (target);
		var cr = target.creature;

		if (!cr)
			return info;

		if (cr.isSummoned)
			return ActionTargetCheckInfo.None;

		var hasSpot = false;

		// Enumerating the target tile yields tiles to test. One tile free for the creature is
		// enough.
		foreach (var i in target) {
			if (i.IsFreeForCreature (cr.creature)) {
				hasSpot = true;
				break;
			}
		}

		if (!hasSpot)
			return ActionTargetCheckInfo.None;

		return info;
	}
}
