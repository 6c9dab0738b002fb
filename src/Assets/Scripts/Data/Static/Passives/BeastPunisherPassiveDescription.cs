/*
 * Replaces the factor placeholder in the matching passive's text with the feature's multiplier,
 * expressed as a percentage change.
 */
using System;
using UnityEngine;

/// <summary>
/// Beast punisher passive description. Uses 'factor' pattern.
/// </summary>
public class BeastPunisherPassiveDescription : CreaturePassiveDescription
{
	public CreaturePassive passive;
	public BeastsPunisherFeature feature;
	public string factor;

	public override string ProcessDescription (string passive, string description)
	{
		if (this.passive.id != passive || string.IsNullOrEmpty (factor)) {
			return description;
		}
		// Example: 1.5 gives 50 and 0.75 gives 25, because only the size of the change is shown.
		description = description.Replace (factor, Convert.ToInt32(Mathf.Abs (feature.factor * 100f - 100f)).ToString ());
		return description;
	}
}
