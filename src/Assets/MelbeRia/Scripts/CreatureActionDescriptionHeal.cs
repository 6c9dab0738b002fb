/*
 * Replaces the template with the heal action's value times the stack's unit count, or times one
 * without a stack; 8 on 5 units prints 40.
 */
using UnityEngine;

public class CreatureActionDescriptionHeal : CreatureActionDescription {

	public ActionHeal action;
	public string template;

	public override string ProcessDescription(string description, CreatureMetadata creature, CreatureStack stack) {
		int stackCount = stack ? stack.count : 1;
		int healing = action.value * stackCount;
		return description.Replace(template, healing.ToString());
	}

}
