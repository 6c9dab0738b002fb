/*
 * Replaces the turns placeholder with the backfire effect's duration when both are set. Then "#X#"
 * always becomes the level's configurator value times 100, so 0.5 shows as 50.
 */
using System;

public class SpellDescriptionFireShield : SpellDescription
{
	public SpellBackfireEffectConfigurator fireShieldConfigurator;

	public BackfireEffect backfireEffect;

	public string turns;

	public override string ProcessDescription(int level, int playerLevel, string description)
	{
		if (backfireEffect != null && !string.IsNullOrEmpty(turns))
		{
			description = description.Replace(turns, backfireEffect.turns.ToString());
		}
		return description.Replace("#X#", (fireShieldConfigurator.levels[level] * 100f).ToString());
	}
}
