/*
 * Shows the healing of the placed healing item multiplied by the stack's unit count, or by one
 * when no stack is given; e.g. 5 healing on 4 units prints 20.
 */
using UnityEngine;

public class CreatureActionDescriptionCook : CreatureActionDescription {

	public ActionTargetedPlaceHealingItem action;
	public string template;

	public override string ProcessDescription(string description, CreatureMetadata creature, CreatureStack stack) {
		if (action == null || string.IsNullOrEmpty(template)) return description;

		int stackCount = stack ? stack.count : 1;
		int healing = action.healing;
		description = description.Replace(
			template, (healing*stackCount).ToString());

		return description;
	}
}
