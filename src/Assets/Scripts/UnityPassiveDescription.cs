/*
 * When the passive id matches and both placeholders are set, factor becomes |stackValue × 100|
 * rounded (0.1 gives "10"), and bonus becomes the feature's initiative as printed by ToString.
 */
using System;
using UnityEngine;

public class UnityPassiveDescription : CreaturePassiveDescription {
	public CreaturePassive passive;
	public InitiativeFeature feature;
	public string factor;
	public string bonus;

	public override string ProcessDescription(string passive, string description) {
		if (this.passive.id != passive || string.IsNullOrEmpty(factor) || string.IsNullOrEmpty(bonus)) {
			return description;
		}
		description = description.Replace(factor, Convert.ToInt32(Mathf.Abs(feature.stackValue * 100)).ToString());
		description = description.Replace(bonus, feature.initiative.ToString());
		return description;
	}
}
