/*
 * Restricts buff targets to creatures of level maxLevel or lower. A maxLevel of 0 or less, and any
 * empty tile, leave the base result unchanged.
 */
using RalteNex;
using UnityEngine;

public class ActionTargetingBuffLevel : ActionTargetingBuff
{
	public int maxLevel;

	public ActionTargetingBuffLevel ()
    {
    }

	public override ActionTargetCheckInfo
	CheckTarget (FieldTile target)
	{
		var info = base.CheckTarget (target);

		if (maxLevel <= 0)
			return info;

		var cr = target.creature;

		if (!cr || cr.creature.metadata.level <= maxLevel)
			return info;

		return ActionTargetCheckInfo.None;
	}
}
