/*
 * Shows the damage of the wave carried by the creature that the cyclops stone action spawns,
 * scaled by the owning stack's count rather than the stack passed in.
 */
using UnityEngine;
using System;
using RalteNex;

public class CreatureActionDescriptionCyclopsStone : CreatureActionDescription {

	public string template;
	public ActionTargetedSpawnCyclopsStone action;

	public override string ProcessDescription(string description, CreatureMetadata creature, CreatureStack stack) {
		if (string.IsNullOrEmpty(template)) return description;
		if (!action) return description;
		if (!action.creature) return description;
		// The wave is looked up under the spawned creature's object; if none exists the text stays
		// as is.
		ActionWave wave = action.creature.GetComponentInChildren<ActionWave>();
		if (!wave) return description;

		int count = action.owner ? action.owner.count : 1;
		if (wave.damage.minValue == wave.damage.maxValue) {
			description = description.Replace(
				template, (wave.damage.minValue*count).ToString());
		}
		else {
			description = description.Replace(
				template,
				string.Format("{0}-{1}", wave.damage.minValue*count, wave.damage.maxValue*count));
		}
		return description;
	}
}
