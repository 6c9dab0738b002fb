/*
 * For a matching passive id, replaces factor with |damageFactor × 100 - 100| rounded to an
 * integer, so damageFactor 0.7 gives "30".
 */
using System;
using UnityEngine;

public class SteelShieldPassiveDescription : CreaturePassiveDescription {
	public CreaturePassive passive;
	public SkeletonResistanceFeature feature;
	public string factor;

	public override string ProcessDescription(string passive, string description) {
		if (this.passive.id != passive || string.IsNullOrEmpty(factor)) {
			return description;
		}
		description = description.Replace(factor, Convert.ToInt32(Mathf.Abs(feature.damageFactor * 100f - 100)).ToString());
		return description;
	}
}
