/*
 * Fills the ranged butcher action's minimum range, range and maximum level into the description.
 */
using UnityEngine;
using RalteNex;

public class CreatureActionDescriptionButcher : CreatureActionDescription {

	public ActionRangedButcher action;

	public string templateMin;
	public string templateRange;
	public string maxLevel;

	public override string ProcessDescription(string description, CreatureMetadata creature, CreatureStack stack) {
		// Range placeholders are replaced only for positive values, so a zero range leaves its
		// placeholder in the text; maxLevel is written whenever its placeholder is set.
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
		if (!string.IsNullOrEmpty(maxLevel)) {
			description = description.Replace(
				maxLevel, action.maxLevel.ToString());
		}
		return description;
	}
}
