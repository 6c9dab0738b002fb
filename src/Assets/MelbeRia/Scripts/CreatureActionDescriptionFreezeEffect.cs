/*
 * Writes a freeze effect's duration, shortened by the configured decrease, followed by a declined
 * round word.
 */
using UnityEngine;
using RalteNex;

public class CreatureActionDescriptionFreezeEffect : CreatureActionDescription {

	public string template;
	public FreezeEffect effect;
	/// <summary>
	/// Turns subtracted from the effect's duration before display; the result is clamped to at
	/// least 1, e.g. 3 turns minus 5 shows 1.
	/// </summary>
	public int decrease;

	public override string ProcessDescription(string description, CreatureMetadata creature, CreatureStack stack) {
		if (!string.IsNullOrEmpty(template) && effect) {
			int turns = Mathf.Max(1, effect.turns - decrease);
			description = description.Replace(
				template, 
				string.Format("{0} {1}", turns, turns.Decline(Localization.GetMessage("Common.Round"),
				    Localization.GetMessage("Common.RoundGenitive"),
				    Localization.GetMessage("Common.RoundGenitivePlural"))));
		}
		return description;
	}
}
