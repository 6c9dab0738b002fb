/*
 * For a matching passive id, replaces factor with |failurePercent - 100| of the first BurnEffect
 * among the melee effects, rounded to an integer, so 70 gives "30".
 */
using System;
using UnityEngine;

public class SharpBladesPassiveDescription : CreaturePassiveDescription {
	public CreaturePassive passive;
	public ActionMelee feature;
	public string factor;

	public override string ProcessDescription(string passive, string description) {
		if (this.passive.id != passive || string.IsNullOrEmpty(factor) || feature.effects == null) {
			return description;
		}
		for (int i = 0; i < feature.effects.Length; ++i) {
			var effect = feature.effects[i];
			if (effect.effect as BurnEffect != null) {
				description = description.Replace(factor, Convert.ToInt32(Mathf.Abs(effect.failurePercent - 100f)).ToString());
				break;
			}
		}
		return description;
	}
}
