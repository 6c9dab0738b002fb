/*
 * Fills a backfire effect's factor as a whole percentage and its turn count followed by the
 * declined word for rounds.
 */
using System;
using UnityEngine;
using RalteNex;

public class CreatureActionDescriptionBackfireEffect : CreatureActionDescription
{

	public BackfireEffect effect;
	public string damage;
	public string rounds;

	public override string ProcessDescription(string description, CreatureMetadata creature, CreatureStack stack)
	{
		if (effect == null)
		{
			return description;
		}

		if (!string.IsNullOrEmpty(damage))
		{
			// Rounded first, then made positive, e.g. 0.333 becomes 33.
			int percents = Mathf.Abs(Mathf.RoundToInt(effect.backfireFactor * 100f));
			
			description = description.Replace(damage, percents.ToString());
		}
		
		if (!string.IsNullOrEmpty(rounds))
		{
			// The number comes first, then the round form PPText.Decline picks for it, e.g. "2"
			// plus the form chosen for two.
			description = description.Replace(rounds, string.Format("{0} {1}", effect.turns, PPText.Decline(effect.turns,
			                                                                                               Localization.GetMessage("Common.Round"), 
			                                                                                               Localization.GetMessage("Common.RoundGenitive"), 
			                                                                                               Localization.GetMessage("Common.RoundGenitivePlural"))));
		}
		
		return description;
	}
	
}
