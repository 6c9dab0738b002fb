/*
 * Replaces the template with the movement action's range, or leaves the text unchanged when the
 * action or template is missing.
 */
using UnityEngine;

public class CreatureActionDescriptionJump : CreatureActionDescription {

	public ActionTargetingMove action;
	public string template;

	public override string ProcessDescription(string description, CreatureMetadata creature, CreatureStack stack) {
		if (action == null || string.IsNullOrEmpty(template)) return description;

		return description.Replace(template, action.range.ToString());
	}

}
