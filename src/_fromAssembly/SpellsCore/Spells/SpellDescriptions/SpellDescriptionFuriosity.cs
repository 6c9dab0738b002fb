/*
 * Replaces "#X#" with the level's configurator value times 100, so 0.5 shows as 50.
 */
using System;

public class SpellDescriptionFuriosity : SpellDescription
{
	public SpellRageFuriosityEffectConfigurator furiosityConfigurator;

	public override string ProcessDescription(int level, int playerLevel, string description)
	{
		return description.Replace("#X#", (furiosityConfigurator.levels[level] * 100f).ToString());
	}
}
