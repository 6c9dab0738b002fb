/*
 * Replaces factor with |woodenFactor × 100| printed as a float, not rounded, so 0.125 gives
 * "12.5"; a different passive id or an empty factor leaves the text unchanged.
 */
using UnityEngine;

public class WoodenPassiveDescription : CreaturePassiveDescription {
	public CreaturePassive passive;
	public WoodenFeature feature;
	public string factor;

	public override string ProcessDescription(string passive, string description) {
		if (this.passive.id != passive || string.IsNullOrEmpty(factor)) {
			return description;
		}
		description = description.Replace(factor, Mathf.Abs(feature.woodenFactor * 100).ToString());
		return description;
	}
}
