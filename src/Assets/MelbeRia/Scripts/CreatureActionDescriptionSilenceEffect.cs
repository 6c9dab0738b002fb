/*
 * Replaces the template with a silence effect's duration followed by the round word that Decline
 * picks from the localized forms, but only when both the template and the effect are set.
 */
using UnityEngine;
using RalteNex;

public class CreatureActionDescriptionSilenceEffect : CreatureActionDescription {

	public string template;
	public SilenceEffect effect;

	public override string ProcessDescription(string description, CreatureMetadata creature, CreatureStack stack) {
		if (!string.IsNullOrEmpty(template) && effect) {
			description = description.Replace(
				template, 
				string.Format("{0} {1}", effect.turns, effect.turns.Decline(Localization.GetMessage("Common.Round"),
					Localization.GetMessage("Common.RoundGenitive"),
					Localization.GetMessage("Common.RoundGenitivePlural"))));
		}
		return description;
	}

}
