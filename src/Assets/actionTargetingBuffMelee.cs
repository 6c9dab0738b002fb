/*
 * Rejects shooter creatures. Empty tiles and non-shooters keep the base buff result.
 */
using RalteNex;
using UnityEngine;

public class ActionTargetingBuffMelee : ActionTargetingBuff
{
	public ActionTargetingBuffMelee ()
    {
    }

	public override ActionTargetCheckInfo
	CheckTarget (FieldTile target)
	{
		var info = base.CheckTarget (target);
		var cr = target.creature;

		if (!cr || !cr.creature.metadata.creature.isShooter)
			return info;

		return ActionTargetCheckInfo.None;
	}
}
