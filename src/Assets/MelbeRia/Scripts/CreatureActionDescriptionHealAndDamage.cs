/*
 * Replaces the template with the minion heal action's damage times the stack's unit count, using
 * one unit when no stack is given.
 */
using UnityEngine;

public class CreatureActionDescriptionHealAndDamage : CreatureActionDescription {

	public ActionHealMinion action;
	public string template;

	public override string ProcessDescription(string description, CreatureMetadata creature, CreatureStack stack) {
		int stackCount = stack ? stack.count : 1;
		int healing = action.damage * stackCount;
		return description.Replace(template, healing.ToString());
	}

}
