/*
 * Writes the alchemist effect's value times the stack's creature count into the template, e.g.
 * value 2 on 6 creatures gives 12, and fills the charges placeholder with the effect's charges as
 * stored.
 */
using System;
using UnityEngine;

public class CreatureActionDescriptionAlchemistBuff : CreatureActionDescription 
{
	public ActionRandomEffectAlchemist special;
	public string template;
	public string charges;

	public override string ProcessDescription(string description, CreatureMetadata creature, CreatureStack stack)
	{
		if (special == null || string.IsNullOrEmpty(template))
			return description;
		
		int count = stack ? stack.count : 1;

		description = description.Replace(template, (count * special.value).ToString());

		if(!string.IsNullOrEmpty(charges))
		{
			description = description.Replace(charges, special.charges.ToString());
		}
		return description;
	}
}
