/*
 * Replaces the charges placeholder with the creature action's charge count, returning the text
 * unchanged when no action is set or the placeholder is empty.
 */
using UnityEngine;
using RalteNex;

public class CreatureActionDescriptionCharges : CreatureActionDescription {


	public CreatureAction action;
	public string templateCharges;

	public override string ProcessDescription(string description, CreatureMetadata creature, CreatureStack stack) {
		if (!action) return description;

		if (!string.IsNullOrEmpty(templateCharges)) {
			description = description.Replace(
				templateCharges, action.charges.ToString());
		}
		return description;
	}
	
}
