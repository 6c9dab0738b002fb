/*
 * Fills the turns placeholder from the freeze or stun effect, then fills "#X#" with the level's
 * base value plus per-level value times player level.
 */
using System;

public class SpellDescriptionLeadership : SpellDescription
{
	public ActionTargetingBuffLeadership leadershipConfigurator;

	public FreezeEffect freezeEffect;

	public StunEffect stunEffect;

	public string turns;

	public override string ProcessDescription(int level, int playerLevel, string description)
	{
		if (freezeEffect != null && !string.IsNullOrEmpty(turns))
		{
			description = description.Replace(turns, freezeEffect.turns.ToString());
		}
		// The stun duration is shown one lower than stored, so 3 turns shows as 2. When a freeze
		// effect is also set, its replacement has already consumed the placeholder, so this one
		// finds nothing to replace.
		if (stunEffect != null && !string.IsNullOrEmpty(turns))
		{
			description = description.Replace(turns, (stunEffect.turns - 1).ToString());
		}
		return description.Replace("#X#", (leadershipConfigurator.levels[level].baseValue + leadershipConfigurator.levels[level].perLevelValue * playerLevel).ToString());
	}
}
