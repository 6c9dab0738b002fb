/*
 * Writes an initiative effect's bonus without its sign and, optionally, its duration; a bonus of
 * -2 and one of 2 both print 2, and nothing is replaced unless the main template is set.
 */
using UnityEngine;
using RalteNex;

public class CreatureActionDescriptionInitiativeEffect : CreatureActionDescription {

	public InitiativeEffect effect;
	public string template;
	public string turns;

	public override string ProcessDescription(string description, CreatureMetadata creature, CreatureStack stack) {
		if (effect == null || string.IsNullOrEmpty(template)) return description;

		int count = System.Math.Abs(effect.initiativeBonus);
		description = description.Replace(template, count.ToString());
		if (!string.IsNullOrEmpty(turns)) {
			description = description.Replace(
				turns, 
				effect.turns.ToString());
		}
		return description;
	}
}
