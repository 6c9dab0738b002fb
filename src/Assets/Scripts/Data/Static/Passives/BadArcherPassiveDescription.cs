/*
 * Fills the chance and dist placeholders for the matching passive from the ranged miss feature. If
 * either placeholder is empty or no feature is linked, the text is returned unchanged.
 */
using UnityEngine;

/// <summary>
/// Bad archer passive description. Uses 'chance' and 'dist' patterns.
/// </summary>
public class BadArcherPassiveDescription : CreaturePassiveDescription
{
	public CreaturePassive passive;
	public ActionRangedMissProximity feature;
	public string chance;
	public string dist;

	public override string ProcessDescription (string passive, string description)
	{
		if (this.passive.id != passive || string.IsNullOrEmpty (chance) || string.IsNullOrEmpty (dist) || feature == null) {
			return description;
		}
		// Example: a missChance of 0.25 shows as "25".
		description = description.Replace (chance, System.Convert.ToInt32 (Mathf.Abs (feature.missChance * 100f)).ToString ());
		// The distance shown is proximityAccurate plus one, so 2 becomes "3".
		description = description.Replace (dist, (feature.proximityAccurate + 1).ToString ());
		return description;
	}
}
