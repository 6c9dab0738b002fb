/*
 * Shows stack size times the creature's leadership times the action's leadership factor, so 3
 * units of leadership 4 with factor 2 print 24; without a creature, 0 is shown.
 */
using UnityEngine;

public class CreatureActionDescriptionSoulReaperEffect : CreatureActionDescription {

	public ActionMeleeHalf control;

	public string template;

	public override string ProcessDescription(string description, CreatureMetadata creature, CreatureStack stack) {
		if (control == null || string.IsNullOrEmpty(template)) return description;

		int stackCount = stack ? stack.count : 1;
		int leadership = creature ? creature.leadership : 0;
		description = description.Replace(
			template, (stackCount*leadership*control.leadershipFactor).ToString());

		return description;
	}
}
