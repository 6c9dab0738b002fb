/*
 * Fills the targeted champion action's stack-scaled damage, the targeting range as "min-max" or as
 * its maximum alone, and the increased-damage bonus as a percentage.
 */
using System;
using UnityEngine;

public class CreatureActionDescriptionActionTargetedChampion : CreatureActionDescription 
{
	public ActionTargetedChampion action;
	public ActionTargetingBarbarian actionTargeting;
	public string template;
	public string range;
	public string max_range;
	public string bonus;

	public override string ProcessDescription(string description, CreatureMetadata creature, CreatureStack stack)
	{
		if (action == null || string.IsNullOrEmpty(template))
			return description;
		
		int count = stack ? stack.count : 1;
		
		if (action.damage.minValue == action.damage.maxValue)
			description = description.Replace(template, (action.damage.minValue * count).ToString());
		else
			description = description.Replace(template, string.Format("{0}-{1}", action.damage.minValue * count, action.damage.maxValue * count));

		if (actionTargeting != null)
		{
			if (!string.IsNullOrEmpty(range))
				description = description.Replace(range, string.Format("{0}-{1}", actionTargeting.minRange, actionTargeting.maxRange));
			if (!string.IsNullOrEmpty(max_range))
				description = description.Replace(max_range, string.Format("{0}", actionTargeting.maxRange));
		}

		// The bonus is increasedDamage times 100, e.g. 0.5 shows as 50, and it is written only
		// when a targeting component is linked.
		if(actionTargeting != null && !string.IsNullOrEmpty(bonus))
			description = description.Replace(bonus, string.Format("{0}", action.increasedDamage * 100f));

		return description;
	}

}
