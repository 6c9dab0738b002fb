/*
 * When the passive id matches and both placeholders are set, factor and bonus become |stackValue ×
 * 100| and |buffValue × 100| rounded to integers, so stackValue 0.05 gives "5".
 */
using System;
using UnityEngine;

public class WildUnityPassiveDescription : CreaturePassiveDescription {
	public CreaturePassive passive;
	public DamageFeature feature;
	public string factor;
	public string bonus;

	public override string ProcessDescription(string passive, string description) {
		if (this.passive.id != passive || string.IsNullOrEmpty(factor) || string.IsNullOrEmpty(bonus)) {
			return description;
		}
		description = description.Replace(factor, Convert.ToInt32(Mathf.Abs(feature.stackValue * 100)).ToString());
		description = description.Replace(bonus, Convert.ToInt32(Mathf.Abs(feature.buffValue * 100)).ToString());
		return description;
	}
}
