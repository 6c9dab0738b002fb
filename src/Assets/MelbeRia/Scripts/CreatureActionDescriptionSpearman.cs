/*
 * Writes a ranged action's damage, scaled by stack size, and its range into the description.
 */
using UnityEngine;

public class CreatureActionDescriptionSpearman : CreatureActionDescription {

	public ActionRanged action;

	public string template;
	public string range;

	public override string ProcessDescription(string description, CreatureMetadata creature, CreatureStack stack) {
		// Damage is written only when its maximum is positive; equal bounds print one number,
		// otherwise "min-max", e.g. 1-3 on 2 units prints "2-6".
		if (!string.IsNullOrEmpty(template) &&
			action.damage.maxValue > 0) {
			int count = stack ? stack.count : 1;
			if (action.damage.minValue == action.damage.maxValue) {
				description = description.Replace(
					template, (action.damage.minValue* count).ToString());
			} else {
				description = description.Replace(
					template, 
					string.Format("{0}-{1}", action.damage.minValue * count, action.damage.maxValue * count));
			}
		}
		if (!string.IsNullOrEmpty(range)) {
			description = description.Replace(
				range, action.range.ToString());
		}
		return description;
	}
}
