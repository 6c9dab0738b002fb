/*
 * For a matching passive id, replaces bonusDamage with 100 + |damageBonus × 100| rounded, so
 * damageBonus 0.25 gives "125".
 */
using System;
using UnityEngine;

public class SightingShotPassiveDescription : CreaturePassiveDescription {
	public CreaturePassive passive;
	public SightingShotFeature feature;
	public string bonusDamage;

	public override string ProcessDescription(string passive, string description) {
		if (this.passive.id != passive || string.IsNullOrEmpty(bonusDamage)) {
			return description;
		}
		description = description.Replace(bonusDamage, Convert.ToInt32(100f + Mathf.Abs(feature.damageBonus * 100f)).ToString());
		return description;
	}
}
