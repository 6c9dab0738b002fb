/*
 * Fills a level-conditional builder's level bounds and maximum level, and the speed effect's bonus
 * without sign, into the description; nothing is replaced when no builder is set.
 */
using UnityEngine;
using RalteNex;

public class CreatureActionDescriptionLevelConditionalEffect : CreatureActionDescription {

	public SpeedEffect effect;
	public LevelConditionalEffectBuilder builder;

	public string template;
	public string templateLevel;
	public string templateLevelMax;

	public override string ProcessDescription(string description, CreatureMetadata creature, CreatureStack stack) {
		if (!builder) return description;

		if (!string.IsNullOrEmpty(templateLevel)) {
			// Equal bounds print one level; otherwise a range such as "1-3" is printed.
			if (builder.minLevel == builder.maxLevel) {
				description = description.Replace(
					templateLevel, builder.minLevel.ToString());
			} else {
				description = description.Replace(
					templateLevel, 
					string.Format("{0}-{1}", builder .minLevel, builder.maxLevel));
			}
		}
		if (effect != null && !string.IsNullOrEmpty(template)) {
			// The absolute value is used, so a penalty of -1 prints 1.
			int spdB = System.Math.Abs(effect.bonus);
			description = description.Replace(template, spdB.ToString());
		}
		if (!string.IsNullOrEmpty(templateLevelMax)) {
			description = description.Replace(templateLevelMax, builder.maxLevel.ToString());
		}
		return description;
	}
}
