/*
 * Substitutes a mass buff's stack-scaled damage into the description and, when a random buff is
 * also linked, that buff's maximum target count.
 */
using System;
using UnityEngine;

public class CreatureActionDescriptionActionBuffMassDamage : CreatureActionDescription 
{
	public ActionBuffMass action;
	public ActionBuffRandom action2;
	public string template;
	public string targets;

	public override string ProcessDescription(string description, CreatureMetadata creature, CreatureStack stack)
	{
		// Without the mass action or the damage placeholder nothing is replaced, including the
		// target count.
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

		if (action2 != null)
		{
			if (!string.IsNullOrEmpty(targets))
			{
				description = description.Replace(targets, action2.maxTargets.ToString());
			}
		}

		return description;
	}
}
