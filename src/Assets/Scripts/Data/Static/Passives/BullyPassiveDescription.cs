/*
 * Replaces the level placeholder in the matching passive's text with one less than the effected
 * retaliation feature's minimum level.
 */
using UnityEngine;

/// <summary>
/// Bully passive description. Uses 'level' pattern.
/// </summary>
public class BullyPassiveDescription : CreaturePassiveDescription
{
	public CreaturePassive passive;
	public ActionMeleeEffectedRetaliation feature;
	public string level;

	public override string ProcessDescription (string passive, string description)
	{
		if (this.passive.id != passive || string.IsNullOrEmpty (level)) {
			return description;
		}

		// Example: a minimum retaliation level of 2 shows as "1".
		description = description.Replace (level, (feature.minRetaliationLevel - 1).ToString ());
		return description;
	}
}
