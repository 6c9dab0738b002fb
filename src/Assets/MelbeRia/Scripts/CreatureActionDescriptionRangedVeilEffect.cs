/*
 * Writes a veil effect's duration with a declined round word, and its miss chance as a rounded
 * percentage.
 */
using UnityEngine;
using RalteNex;

public class CreatureActionDescriptionRangedVeilEffect : CreatureActionDescription {

	public string templateRounds;
	public string templatePossibility;

	public RangedVeilEffect effect;

	public override string ProcessDescription(string description, CreatureMetadata creature, CreatureStack stack) {
		if (!effect) return description;

		if (!string.IsNullOrEmpty(templateRounds)) {
			description = description.Replace(
				templateRounds, string.Format(
					"{0} {1}", effect.turns, effect.turns.Decline(Localization.GetMessage("Common.Round"),
					                                              Localization.GetMessage("Common.RoundGenitive"),
					                                              Localization.GetMessage("Common.RoundGenitivePlural"))));
		}
		if (!string.IsNullOrEmpty(templatePossibility)) {
			description = description.Replace(
				templatePossibility, string.Format("{0}%", Mathf.RoundToInt(effect.missChance * 100f)));
		}
		return description;
	}

}
