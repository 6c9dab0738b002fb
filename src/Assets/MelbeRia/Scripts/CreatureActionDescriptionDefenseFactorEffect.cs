/*
 * Fills a defense factor effect's factor as a percentage, and its duration followed by a declined
 * round word.
 */
using UnityEngine;
using RalteNex;

public class CreatureActionDescriptionDefenseFactorEffect : CreatureActionDescription {

	public DefenseFactorEffect effect;

	public string template;
	public string templateRounds;

	public override string ProcessDescription(string description, CreatureMetadata creature, CreatureStack stack) {
		if (effect == null) return description;

		if (!string.IsNullOrEmpty(template)) {
			// A factor of 0.5 prints 50; Mathf.RoundToInt rounds exact halves to the even integer.
			int factorP = Mathf.RoundToInt(effect.factor*100f);
			description = description.Replace(template, factorP.ToString());
		}
		if (!string.IsNullOrEmpty(templateRounds)) {
			// Decline receives the singular and both genitive forms of the localized round word.
			description = description.Replace(
				templateRounds, string.Format(
					"{0} {1}", effect.turns, effect.turns.Decline(Localization.GetMessage("Common.Round"),
					                                              Localization.GetMessage("Common.RoundGenitive"),
					                                              Localization.GetMessage("Common.RoundGenitivePlural"))));
		}
		return description;
	}

}
