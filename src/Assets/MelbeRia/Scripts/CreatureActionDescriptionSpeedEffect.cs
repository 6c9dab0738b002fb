/*
 * Writes a speed effect's bonus without sign, and the builder's level span, into the description.
 */
using UnityEngine;

public class CreatureActionDescriptionSpeedEffect : CreatureActionDescription {

	public SpeedEffect effect;
	public LevelSelfConditionalEffectBuilder effectBuilder;

	public string template;
	public string levels;

	public override string ProcessDescription(string description, CreatureMetadata creature, CreatureStack stack) {
		if (effect == null) return description;

		if (!string.IsNullOrEmpty(template)) {
			int spdB = System.Math.Abs(effect.bonus);
			description = description.Replace(template, spdB.ToString());
		}
		if (effectBuilder != null && !string.IsNullOrEmpty(levels)) {
			// The span needs both a builder and a levels placeholder; a minimum level of 0 shows
			// only the maximum, e.g. "3", otherwise a range such as "2-3" is written.
			if (effectBuilder.minLevel == 0) {
				description = description.Replace(
					levels, string.Format(
						"{0}", effectBuilder.maxLevel));
			} else {
				description = description.Replace(
					levels, string.Format(
						"{0}-{1}", effectBuilder.minLevel, effectBuilder.maxLevel));
			}
		}
		return description;
	}
}
