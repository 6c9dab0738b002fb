/*
 * Fills turns from the trance effect when both are set. Then "#X#" always becomes the level's
 * configurator value times 100, so 0.5 shows as 50.
 */
using System;

public class SpellTranceDescription : SpellDescription
{
	public SpellRageTranceEffectConfigurator tranceConfigurator;

	public SpellRageTranceEffect tranceEffect;

	public string turns;

	public override string ProcessDescription(int level, int playerLevel, string description)
	{
		if (tranceEffect != null && !string.IsNullOrEmpty(turns))
		{
			description = description.Replace(turns, tranceEffect.turns.ToString());
		}
		return description.Replace("#X#", (tranceConfigurator.levels[level] * 100f).ToString());
	}
}
