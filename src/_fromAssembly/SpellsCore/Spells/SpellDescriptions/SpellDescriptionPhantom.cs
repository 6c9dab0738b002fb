/*
 * Replaces "#X#" with the level's base value plus per-level value times player level; for example,
 * 2 + 1×6 = 8.
 */
using System;

public class SpellDescriptionPhantom : SpellDescription
{
	public SpellSpawnPhantomApplicator phantomConfigurator;

	public override string ProcessDescription(int level, int playerLevel, string description)
	{
		return description.Replace("#X#", (phantomConfigurator.levels[level].baseValue + phantomConfigurator.levels[level].perLevelValue * playerLevel).ToString());
	}
}
