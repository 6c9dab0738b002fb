/*
 * Writes a stun effect's duration minus one, after dropping its sign, so a stun stored as 2 turns
 * is shown as 1.
 */
using UnityEngine;

public class CreatureActionDescriptionStunEffect : CreatureActionDescription {


	public StunEffect effect;
	public string template;

	public override string ProcessDescription(string description, CreatureMetadata creature, CreatureStack stack) {
		if (effect == null) return description;

		if (!string.IsNullOrEmpty(template)) { 
			int turns = System.Math.Abs(effect.turns);
			description = description.Replace(
				template,
				(turns-1).ToString());
		}
		return description;
	}
}
