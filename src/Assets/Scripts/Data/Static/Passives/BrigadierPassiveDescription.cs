/*
 * Fills the bonus, level and percent placeholders in the text from an initiative effect, a
 * level-conditional builder and a melee action. The passive id is never compared, so only a
 * missing effect or an empty templateBonus leaves the text unchanged. The level and percent
 * placeholders are each filled only when their source and template are set.
 */
using System;
using UnityEngine;
using RalteNex;

/// <summary>
/// Brigadier passive description. Uses 'bonus', 'level' and 'percent' patterns.
/// </summary>
public class BrigadierPassiveDescription : CreaturePassiveDescription
{
	public CreaturePassive passive;
	public InitiativeEffect effect;
	public string templateBonus;
	public LevelConditionalEffectBuilder builder;
	public string templateLevel;
	public string templateLevelMax;
	public ActionMelee action;
	public string percent;

	public override string ProcessDescription (string passive, string description)
	{
		if (effect == null || string.IsNullOrEmpty (templateBonus)) {
			return description;
		}
		// The initiative bonus is shown without its sign.
		var bonus = Mathf.Abs (effect.initiativeBonus);
		description = description.Replace (templateBonus, bonus.ToString ());
		if (builder != null) {
			if (!string.IsNullOrEmpty (templateLevel)) {
				// Equal bounds show a single level such as "3", otherwise a range such as "2-5".
				if (builder.minLevel == builder.maxLevel) {
					description = description.Replace (templateLevel, builder.minLevel.ToString ());
				} else {
					description = description.Replace (templateLevel, string.Format ("{0}-{1}", builder.minLevel, builder.maxLevel));
				}
			}
			if (!string.IsNullOrEmpty (templateLevelMax)) {
				description = description.Replace (templateLevelMax, builder.maxLevel.ToString ());
			}
		}
		if (action != null && !string.IsNullOrEmpty (percent)) {
			// Only the first effect's success percent is used.
			description = description.Replace (percent, action.effects [0].successPercent.ToString ());
		}
		return description;
	}
}
