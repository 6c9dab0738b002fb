/*
 * Writes the targeted heal's healing input value, and the immunity action's range, into the
 * description.
 */
using UnityEngine;
using RalteNex;

public class CreatureActionDescriptionTargetedHeal : CreatureActionDescription {

	public ActionTargetedHeal effect;
	public ActionTargetingImmunity effect2;
	public string value;
	public string cells;

	public override string ProcessDescription(string description, CreatureMetadata creature, CreatureStack stack) {
		if (effect == null) return description;

		if (!string.IsNullOrEmpty(value)) {
			description = description.Replace(
				value, effect.healingInput.value.ToString());
		}

		if (!string.IsNullOrEmpty(cells)) {
			// The cells placeholder reads its range from effect2, the immunity action, not from
			// the heal action.
			description = description.Replace(
				cells, effect2.range.ToString());
		}
		return description;
	}
}
