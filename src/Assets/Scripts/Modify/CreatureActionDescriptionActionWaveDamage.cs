/*
 * Writes a wave action's damage, multiplied by the stack's creature count, and its radius into the
 * description.
 */
using System;
using UnityEngine;

public class CreatureActionDescriptionActionWaveDamage : CreatureActionDescription 
{
	public ActionWave action;
	public string template;
	public string radius;
	
	public override string ProcessDescription(string description, CreatureMetadata creature, CreatureStack stack)
	{
		if (action == null || string.IsNullOrEmpty(template))
		{
			return description;
		}

		int count = stack ? stack.count : 1;

		if (action.damage.minValue == action.damage.maxValue)
		{
			description = description.Replace(template, (action.damage.minValue * count).ToString());
		}
		else
		{
			description = description.Replace(template, string.Format("{0}-{1}", action.damage.minValue * count, action.damage.maxValue * count));
		}
		
		// The radius is written as stored, and only when the action and the damage template are
		// both set.
		if (!string.IsNullOrEmpty(radius))
		{
			description = description.Replace(radius, action.radius.ToString());
		}
		
		return description;
	}
}
