/*
 * Writes a vampiric ranged attack's damage, scaled by stack size, and its healing share as a
 * percentage.
 */
using UnityEngine;

public class CreatureActionDescriptionRangeVampiric : CreatureActionDescription {

	public ActionRangedVampiricHeal action;

	public string damageMin;
	public string damageMax;
	public string healPercantage;

	public override string ProcessDescription(string description, CreatureMetadata creature, CreatureStack stack) {
		// Both damage placeholders must be set and the maximum must be positive; the single value
		// or the "min-max" range goes into damageMin.
		if (!string.IsNullOrEmpty(damageMin) && 
			!string.IsNullOrEmpty(damageMax) && 
			action.damage.minValue >= 0 && action.damage.maxValue > 0) {
			int count = stack ? stack.count : 1;
			if (action.damage.minValue == action.damage.maxValue) {
				description = description.Replace(
					damageMin, (action.damage.minValue* count).ToString());
			} else {
				description = description.Replace(
					damageMin, 
					string.Format("{0}-{1}", action.damage.minValue * count, action.damage.maxValue * count));
			}
		}
		if (!string.IsNullOrEmpty(healPercantage)) {
			// A factor of 0.5 prints 50, without rounding.
			description = description.Replace(
				healPercantage, (action.factorVampiric * 100f).ToString());
		}
		return description;
	}
}
