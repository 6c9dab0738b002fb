/*
 * Shows the hit point bonus of the spawned digger stone times the owning stack's count, or times
 * one when there is no owner.
 */
using UnityEngine;
using RalteNex;

public class CreatureActionDescriptionDiggerStone : CreatureActionDescription {

	public string template;
	public ActionTargetedSpawnDiggerStone action;

	public override string ProcessDescription(string description, CreatureMetadata creature, CreatureStack stack) {
		if (template != null) {
			int count = action.owner == null ? 1 : action.owner.count;
			int hp = action.spawnHitPointsBonus * count;
			description = description.Replace(template, hp.ToString());
		}
		return description;
	}

}
