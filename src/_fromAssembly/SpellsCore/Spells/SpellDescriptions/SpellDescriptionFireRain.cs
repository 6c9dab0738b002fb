/*
 * Fills two description placeholders: damage from the level's base plus per-player-level value,
 * and the spell's maximum target count. The text is returned unchanged if either placeholder is
 * unset.
 */
using System;

public class SpellDescriptionFireRain : SpellDescription
{
	public SpellDamageApplicator damageApplicator;

	public BravelandOnline.CompositeRandomTargetedSpell targetedSpell;

	public string template1;

	public string template2;

	public override string ProcessDescription(int level, int playerLevel, string description)
	{
		if (string.IsNullOrEmpty(template1) || string.IsNullOrEmpty(template2))
		{
			return description;
		}
		// For example, base 10 and per-level 2 at player level 5 give 20.
		int num = damageApplicator.levels[level].baseValue + damageApplicator.levels[level].perLevelValue * playerLevel;
		description = description.Replace(template1, num.ToString());
		description = description.Replace(template2, targetedSpell.maxTargets.ToString());
		return description;
	}
}
