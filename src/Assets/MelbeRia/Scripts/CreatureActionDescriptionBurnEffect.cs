/*
 * Fills a burn effect description with four values, each only when its placeholder is set: damage
 * scaled by stack size, the duration with a declined round word, the buff action's range, and the
 * bare turn count.
 */
using UnityEngine;
using RalteNex;

public class CreatureActionDescriptionBurnEffect : CreatureActionDescription {

	public BurnEffect effect;
	public ActionBuff actionBuff;

	public string template;
	public string templateRounds;
	public string range;
	public string turns;

	public override string ProcessDescription(string description, CreatureMetadata creature, CreatureStack stack) {
		if (effect == null) return description;

		// With no stack the damage is shown for a single unit.
		int stackCount = stack ? stack.count : 1;
		if (!string.IsNullOrEmpty(template)) {
			// Equal bounds print one number; otherwise a range is printed, e.g. 2 to 4 damage on a
			// stack of 3 becomes "6-12".
			if (effect.damage.minValue == effect.damage.maxValue) {
				description = description.Replace(
					template, (effect.damage.minValue* stackCount).ToString());
			} 
			else {
				description = description.Replace(
					template, 
					string.Format("{0}-{1}", effect.damage.minValue * stackCount, effect.damage.maxValue * stackCount));
			}
		}
		if (!string.IsNullOrEmpty(templateRounds)) {
			// Writes the count followed by the round word that Decline picks from the three
			// localized forms.
			description = description.Replace(
				templateRounds, string.Format(
					"{0} {1}", effect.turns, effect.turns.Decline(Localization.GetMessage("Common.Round"),
					                                              Localization.GetMessage("Common.RoundGenitive"),
					                                              Localization.GetMessage("Common.RoundGenitivePlural"))));
		}
		if (actionBuff != null && !string.IsNullOrEmpty(range)) {
			description = description.Replace(
				range, actionBuff.range.ToString());
		}
		if (!string.IsNullOrEmpty(turns)) {
			description = description.Replace(
				turns, 
				effect.turns.ToString());
		}
		return description;
	}

}
