/*
 * Replaces the rounds placeholder with the teleport action's initial cooldown, returning the text
 * unchanged when the action or placeholder is missing.
 */
using UnityEngine;
using RalteNex;

public class CreatureActionDescriptionInfernalSpot : CreatureActionDescription {

	public ActionTeleport effect;

	public string rounds;

	public override string ProcessDescription(string description, CreatureMetadata creature, CreatureStack stack) {
		if (effect == null) return description;

		if (string.IsNullOrEmpty(rounds)) return description;


		return description.Replace(
			rounds, effect.initialCooldown.ToString());
	}
}
