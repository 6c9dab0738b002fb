/*
 * Fills template with the level's heal amount, and then template2 with that amount multiplied by
 * percentToAllies.
 */
using System;

public class SpellDescriptionNatureResurrectMass : SpellDescription
{
	public HealingApplicatorLevelsMass healApplicator;

	public string template;

	public string template2;

	public override string ProcessDescription(int level, int playerLevel, string description)
	{
		// template2 is only considered once template is set.
		if (string.IsNullOrEmpty(template))
		{
			return description;
		}
		int num = healApplicator.levels[level].baseValue + healApplicator.levels[level].perLevelValue * playerLevel;
		description = description.Replace(template, num.ToString());
		if (string.IsNullOrEmpty(template2))
		{
			return description;
		}
		return description.Replace(template2, (num * healApplicator.percentToAllies).ToString());
	}
}
