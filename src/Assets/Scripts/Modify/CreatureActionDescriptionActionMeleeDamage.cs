/*
 * Fills a melee action's stack-scaled damage into the description and, when a level-conditional
 * stun is linked, the stun duration and its maximum level.
 */
using System;
using UnityEngine;

public class CreatureActionDescriptionActionMeleeDamage : CreatureActionDescription 
{
	public ActionMelee action;
	public LevelConditionalEffectBuilder stunEffectBuilder;
	public string template;
	public string turns;
	public string level;
    
	public override string ProcessDescription(string description, CreatureMetadata creature, CreatureStack stack)
	{
		if (action == null || string.IsNullOrEmpty(template))
			return description;
		
		// With no stack the per-creature damage is shown.
		int count = stack ? stack.count : 1;
		
		if (action.damage.minValue == action.damage.maxValue)
			description = description.Replace(template, (action.damage.minValue * count).ToString());
		else
			description = description.Replace(template, string.Format("{0}-{1}", action.damage.minValue * count, action.damage.maxValue * count));
	
		// Only a builder whose effect is a StunEffect counts; its turn count is shown minus one,
		// and the level placeholder is filled only inside this branch, so it also needs turns set.
		if (stunEffectBuilder != null && stunEffectBuilder.effect as StunEffect != null && !string.IsNullOrEmpty(turns)) 
		{
			description = description.Replace(turns, ((stunEffectBuilder.effect as StunEffect).turns - 1).ToString());

			if (!string.IsNullOrEmpty(level)) 
			{
				description = description.Replace(level, stunEffectBuilder.maxLevel.ToString());
			}
		}

		return description;
	}
}
