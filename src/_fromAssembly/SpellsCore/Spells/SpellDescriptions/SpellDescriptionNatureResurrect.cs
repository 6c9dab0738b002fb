/*
 * Replaces template with the level's heal amount: base value plus per-level value times player
 * level, e.g. 20 + 5×4 = 40. An empty template leaves the text unchanged.
 */
using System;

public class SpellDescriptionNatureResurrect : SpellDescription
{
	public HealingApplicatorLevels healApplicator;

	public string template;

	public override string ProcessDescription(int level, int playerLevel, string description)
	{
		if (string.IsNullOrEmpty(template))
		{
			return description;
		}
		int num = healApplicator.levels[level].baseValue + healApplicator.levels[level].perLevelValue * playerLevel;
		return description.Replace(template, num.ToString());
	}
}
