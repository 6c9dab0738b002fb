/*
 * Replaces the range placeholder with the splash wave action's range as stored; nothing is
 * replaced without an action or a placeholder.
 */
using System;
using UnityEngine;

public class CreatureActionDescriptionActionWaveSplashRange : CreatureActionDescription 
{
	public ActionWaveSplashImp action;
	public string templateRange;
	
	public override string ProcessDescription(string description, CreatureMetadata creature, CreatureStack stack)
	{
		if (action == null)
		{
			return description;
		}
		
		if (!string.IsNullOrEmpty(templateRange))
		{
			description = description.Replace(templateRange, action.range.ToString());
		}

		return description;
	}
	
}
