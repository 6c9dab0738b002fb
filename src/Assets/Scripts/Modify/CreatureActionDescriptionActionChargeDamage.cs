/*
 * Writes the charged damage of the charge action's follow-up action into the description,
 * multiplied by the stack's creature count, or by one without a stack.
 */
using System;
using UnityEngine;

public class CreatureActionDescriptionActionChargeDamage : CreatureActionDescription 
{
	public ActionCharge action;
	public string template;

	public override string ProcessDescription(string description, CreatureMetadata creature, CreatureStack stack)
	{
		// Both the charge action and its charged action must be set, or the text is returned
		// unchanged.
		if(action == null || action.chargedAction == null || string.IsNullOrEmpty(template))
			return description;

		var serviceAction = action.chargedAction;
		int count = stack ? stack.count : 1;
		
		if(serviceAction.chargedDamage.minValue == serviceAction.chargedDamage.maxValue)
			description = description.Replace(template, (serviceAction.chargedDamage.minValue * count).ToString());
		else
			description = description.Replace(template, string.Format("{0}-{1}", serviceAction.chargedDamage.minValue * count, serviceAction.chargedDamage.maxValue * count));

		return description;
	}
}
