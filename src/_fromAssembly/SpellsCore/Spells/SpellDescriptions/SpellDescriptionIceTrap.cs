/*
 * Replaces template with the level's base value plus per-level value times player level. An empty
 * template leaves the text unchanged.
 */
using System;

public class SpellDescriptionIceTrap : SpellDescription
{
	public SpellSpawnTrapApplicator trapApplicator;

	public string template;

	public override string ProcessDescription(int level, int playerLevel, string description)
    {
		if (string.IsNullOrEmpty(template))
		{
			return description;
		}
		// For example, base 4 and per-level 1 at player level 3 give 7.
		int num = trapApplicator.levels[level].baseValue + trapApplicator.levels[level].perLevelValue * playerLevel;
		return description.Replace(template, num.ToString());
	}
}
