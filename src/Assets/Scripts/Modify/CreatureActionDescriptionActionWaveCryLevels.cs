/*
 * Replaces the template with the wave fear action's fear levels: a "1-N" range when the maximum
 * exceeds one, e.g. 3 gives "1-3", otherwise the maximum alone.
 */
using System;
using UnityEngine;

public class CreatureActionDescriptionActionWaveCryLevels : CreatureActionDescription 
{
	public string template;
	public ActionWaveFear action;
	
	public override string ProcessDescription(string description, CreatureMetadata creature, CreatureStack stack)
	{
		if (!string.IsNullOrEmpty(template) && action) 
		{				
			if(action.maxFearLevel > 1)
				description = description.Replace(template, string.Format("{0}-{1}", 1, action.maxFearLevel));
			else
				description = description.Replace(template, action.maxFearLevel.ToString());
		}
		return description;
	}
}
