/*
 * Replaces the min and max placeholders with the targeting component's minimum and maximum range,
 * each only when its placeholder text is set.
 */
using System;
using UnityEngine;

public class CreatureActionDescriptionBarbarian : CreatureActionDescription 
{
	public ActionTargetingBarbarian action;
	public string min;
	public string max;
	
	public override string ProcessDescription(string description, CreatureMetadata creature, CreatureStack stack)
	{
		if (action == null)
			return description;
		
		if (!string.IsNullOrEmpty(min))
			description = description.Replace(min, action.minRange.ToString());
		
		if (!string.IsNullOrEmpty(max))
			description = description.Replace(max, action.maxRange.ToString());
		
		return description;
	}
}
