/*
 * Writes a curse effect's factor as a rounded percentage and, if a turns placeholder is set, its
 * duration.
 */
using UnityEngine;
using RalteNex;

public class CreatureActionDescriptionCurseEffect : CreatureActionDescription {

	public CurseEffect effect;
	public string templatePercent;
	public string turns;

	public override string ProcessDescription(string description, CreatureMetadata creature, CreatureStack stack) {
		// The percent placeholder is required; without it even the turns placeholder is left
		// untouched.
		if (string.IsNullOrEmpty(templatePercent)) return description;
		if (!effect) return description;

		description = description.Replace(
			templatePercent, Mathf.RoundToInt(effect.factor*100f).ToString());

		if (!string.IsNullOrEmpty(turns)) {
			description = description.Replace(
				turns, 
				effect.turns.ToString());
		}

		return description;
	}
}
