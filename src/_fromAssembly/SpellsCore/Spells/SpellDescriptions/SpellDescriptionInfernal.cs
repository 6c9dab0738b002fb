/*
 * Replaces template with the level's base value plus per-level value times player level; for
 * example, 5 + 2×3 = 11. An empty template leaves the text unchanged.
 */
using System;

public class SpellDescriptionInfernal : SpellDescription
{
	public SpellSpawnInfernalApplicator infernalApplicator;

	public string template;

	public override string ProcessDescription(int level, int playerLevel, string description)
	{
		if (string.IsNullOrEmpty(template))
		{
			return description;
		}
		int num = infernalApplicator.levels[level].baseValue + infernalApplicator.levels[level].perLevelValue * playerLevel;
		return description.Replace(template, num.ToString());
	}
}
