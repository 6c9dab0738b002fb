/*
 * Writes a legacy action's minimum range and range into the description, replacing each
 * placeholder only when its value is positive, so a minimum range of 0 leaves that placeholder in
 * the text.
 */
using UnityEngine;

public class CreatureActionDescriptionRange : CreatureActionDescription {

	public LegacyCreatureAction action;

	public string templateMin;
	public string templateRange;

	public override string ProcessDescription(string description, CreatureMetadata creature, CreatureStack stack) {
		if (!string.IsNullOrEmpty(templateMin) &&
		    action.rangeMin > 0) {
			description = description.Replace(
				templateMin, action.rangeMin.ToString());
		}
		if (!string.IsNullOrEmpty(templateRange) &&
		    action.range > 0) {
			description = description.Replace(
				templateRange, action.range.ToString());
		}
		return description;
	}
}
