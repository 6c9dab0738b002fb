/*
 * Fills an attack effect's bonus as a whole percentage and its duration as a number followed by
 * the word for rounds, declined for that number.
 */
using System;
using UnityEngine;
using RalteNex;

public class CreatureActionDescriptionAttackEffect : CreatureActionDescription
{

	public string template;
	public string templateRounds;
	public AttackEffect effect;
    
	public override string ProcessDescription(string description, CreatureMetadata creature, CreatureStack stack)
	{
		if (!effect)
			return description;
		
		if (!string.IsNullOrEmpty(template))
		{
			// The sign is dropped, so a bonus of -0.25 and of 0.25 both show 25.
			int percents = Mathf.Abs(Mathf.RoundToInt(effect.bonus * 100f));

			description = description.Replace(template, percents.ToString());
		}

		if (!string.IsNullOrEmpty(templateRounds))
		{
			// PPText.Decline chooses among the three localized round forms by the turn count.
			description = description.Replace(templateRounds, string.Format("{0} {1}", effect.turns, PPText.Decline(effect.turns,
			                                                                                                         Localization.GetMessage("Common.Round"), 
			                                                                                                         Localization.GetMessage("Common.RoundGenitive"), 
			                                                                                                         Localization.GetMessage("Common.RoundGenitivePlural"))));
		}

		return description;
	}
	
}
