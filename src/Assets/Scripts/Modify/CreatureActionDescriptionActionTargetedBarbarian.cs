/*
 * Fills the targeted action's damage, scaled by the stack's creature count, and the targeting
 * component's range written as "min-max".
 */
using System;
using UnityEngine;

public class CreatureActionDescriptionActionTargetedBarbarian : CreatureActionDescription 
{
	public ActionTargetedBarbarian action;
	public ActionTargetingBarbarian actionTargeting;
	public string template;
	public string range;

	public override string ProcessDescription(string description, CreatureMetadata creature, CreatureStack stack)
	{
		if (action == null || string.IsNullOrEmpty(template))
			return description;
		
		int count = stack ? stack.count : 1;
		
		if (action.damage.minValue == action.damage.maxValue)
			description = description.Replace(template, (action.damage.minValue * count).ToString());
		else
			description = description.Replace(template, string.Format("{0}-{1}", action.damage.minValue * count, action.damage.maxValue * count));
		
		// Without a targeting component the range placeholder stays; otherwise minRange 2 and
		// maxRange 4 become "2-4".
		if (actionTargeting != null)
		{
			if (!string.IsNullOrEmpty(range))
				description = description.Replace(range, string.Format("{0}-{1}", actionTargeting.minRange, actionTargeting.maxRange));
		}
		
		return description;
	}

}
