/*
 * Replaces the targets placeholder with a comma-separated list of the creature titles the
 * target-bonus action applies to.
 */
using System;
using UnityEngine;

public class CreatureActionDescriptionActionBuffTarget : CreatureActionDescription 
{
	public ActionBuffTargetBonus action;
	public string targets;

	public override string ProcessDescription(string description, CreatureMetadata creature, CreatureStack stack)
	{

		if (action != null)
		{
			if (!string.IsNullOrEmpty(targets))
			{
				// Expects at least one target type; e.g. three types give "A, B, C".
				string tgets = action.targetTypes[0].creature.metadata.title;
				for (int i = 0; i < action.targetTypes.Length - 1; i++)
					tgets += ", " + action.targetTypes[i + 1].creature.metadata.title;
				
				description = description.Replace(targets, tgets);
			}
		}

		return description;
    }
}
