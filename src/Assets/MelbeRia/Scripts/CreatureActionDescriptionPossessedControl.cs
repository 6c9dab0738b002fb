/*
 * Writes the possessed control's leadership times stack size, and its level span, which starts at
 * 1.
 */
using UnityEngine;

public class CreatureActionDescriptionPossessedControl : CreatureActionDescription {

	public ActionTargetingBuffPossesedControl control;

	public string template;
	public string levels;

	public override string ProcessDescription(string description, CreatureMetadata creature, CreatureStack stack) {
		// Without the leadership placeholder the level span is not replaced either.
		if (control == null || string.IsNullOrEmpty(template)) return description;

		int stackCount = stack ? stack.count : 1;
		description = description.Replace(
			template, (stackCount*control.leadershipUnit).ToString());
		if (!string.IsNullOrEmpty(levels)) {
			description = description.Replace(
				levels, string.Format(
					"1-{0}", control.maxLevel));
		}

		return description;
	}
	
}
