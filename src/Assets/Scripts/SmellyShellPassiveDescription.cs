/*
 * For a matching passive id with a non-null effect, fills two optional placeholders.
 * templateRounds becomes the turn count plus the round word that PPText.Decline picks for that
 * count from three localized forms. chance becomes |failurePercent - 100| of the first FearEffect
 * among the ranged effects, so 60 gives "40". Each placeholder is skipped when it is empty or its
 * data is missing.
 */
using System;
using UnityEngine;
using RalteNex;

public class SmellyShellPassiveDescription : CreaturePassiveDescription {
	public CreaturePassive passive;
	public string templateRounds;
	public string chance;
	public FearEffect effect;
	public ActionRanged actionRanged;

	public override string ProcessDescription(string passive, string description) {
		if (this.passive.id != passive || effect == null) {
			return description;
		}
		if (!string.IsNullOrEmpty(templateRounds)) {
			description = description.Replace(templateRounds, string.Format("{0} {1}", effect.turns,
			                                                                PPText.Decline(effect.turns,
			               Localization.GetMessage("Common.Round"),
			               Localization.GetMessage("Common.RoundGenitive"),
			               Localization.GetMessage("Common.RoundGenitivePlural"))));
		}
		if (actionRanged != null && actionRanged.effects != null && !string.IsNullOrEmpty(chance)) {
			for (int i = 0; i < actionRanged.effects.Length; ++i) {
				var actionEffect = actionRanged.effects[i];
				if (actionEffect.effect as FearEffect != null) {
					description = description.Replace(chance, Convert.ToInt32(Mathf.Abs(actionEffect.failurePercent - 100f)).ToString());
					break;
				}
			}
		}
		return description;
	}
}
