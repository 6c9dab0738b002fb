/*
 * Replaces the level placeholder in the matching passive's text with one less than the retaliation
 * feature's minimum level.
 */
using UnityEngine;

/// <summary>
/// Bully2 passive description. Uses 'level' pattern.
/// </summary>
public class Bully2PassiveDescription : CreaturePassiveDescription
{
	public CreaturePassive passive;
	public ActionMeleeRetaliation feature;
	public string level;

	public override string ProcessDescription (string passive, string description)
	{
		if (this.passive.id != passive || string.IsNullOrEmpty (level)) {
			return description;
		}

		// Example: a minimum retaliation level of 4 shows as "3".
		description = description.Replace (level, (feature.minRetaliationLevel - 1).ToString ());
		return description;
	}
}
