/*
 * Narrows buff targeting to creatures that have at least one entry present in their special
 * actions. Empty tiles keep the base result.
 */
using RalteNex;
using UnityEngine;

public class ActionTargetingBuffAbilities : ActionTargetingBuff
{
	public ActionTargetingBuffAbilities ()
    {
    }

	public override ActionTargetCheckInfo
	CheckTarget (FieldTile target)
	{
		var info = base.CheckTarget (target);
		var cr = target.creature;

		if (!cr)
			return info;

		// A creature with no special-actions array, or with only empty entries, is rejected.
		if (cr.creature.specialActions != null) {
			for (var i = 0; i < cr.creature.specialActions.Length; i++) {
				if (cr.creature.specialActions [i])
					return info;
			}
		}

		return ActionTargetCheckInfo.None;
	}
}
