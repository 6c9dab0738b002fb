/*
 * Fills a golem defense effect's duration with a declined round word, its speed penalty and its
 * factor as a percentage above 100.
 */
using UnityEngine;
using RalteNex;

public class CreatureActionDescriptionGolemDefenseEffect : CreatureActionDescription {

	public string templateRounds;
	public string factor;
	public string speed;

	public GolemDefenseEffect effect;

	public override string ProcessDescription(string description, CreatureMetadata creature, CreatureStack stack) {
		if (!effect) return description;

		if (!string.IsNullOrEmpty(templateRounds)) {
			description = description.Replace(
				templateRounds, string.Format(
					"{0} {1}", effect.turns, effect.turns.Decline(Localization.GetMessage("Common.Round"),
					                                              Localization.GetMessage("Common.RoundGenitive"),
					                                              Localization.GetMessage("Common.RoundGenitivePlural"))));
		}
		if (!string.IsNullOrEmpty(speed)) {
			// The penalty is written as stored, sign included.
			description = description.Replace(
				speed, effect.speedPenalty.ToString());
		}
		if (!string.IsNullOrEmpty(factor)) {
			// The factor is shown as its excess over 100 percent: 1.3 prints 30, and a factor
			// below 1 prints a negative number.
			int factorBonus = System.Convert.ToInt32(effect.factor * 100f) - 100;
			description = description.Replace(
				factor, factorBonus.ToString());
		}
		return description;
	}
}
