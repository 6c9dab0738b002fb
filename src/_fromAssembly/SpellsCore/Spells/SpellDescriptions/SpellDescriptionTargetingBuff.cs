/*
 * Fills turns from the veil effect when both are set. Then "#X#" always becomes the level's base
 * value plus per-level value times player level.
 */
using System;

public class SpellDescriptionTargetingBuff : SpellDescription
{
	public ActionTargetingBuffLeadershipRanged buffConfigurator;

	public RangedVeilEffect veilEffect;

	public string turns;

	public override string ProcessDescription(int level, int playerLevel, string description)
	{
		if (veilEffect != null && !string.IsNullOrEmpty(turns))
		{
			description = description.Replace(turns, veilEffect.turns.ToString());
		}
		return description.Replace("#X#", (buffConfigurator.levels[level].baseValue + buffConfigurator.levels[level].perLevelValue * playerLevel).ToString());
	}
}
