/*
 * Fills placeholders in a buff action's description: the damage scaled by the stack size, plus
 * optional range, freeze turns and level bounds. Each placeholder field holds the literal text to
 * replace and is skipped when empty.
 */
using System;
using UnityEngine;

public class CreatureActionDescriptionActionBuffDamage : CreatureActionDescription 
{
	public ActionBuff action;
	public FreezeEffect freezeEffect;
	public LevelConditionalEffectBuilder levelConditional;
	public string template;
	public string turns;
	public string range;
	
	public string minLevel;
	public string maxLevel;
	
	public override string ProcessDescription(string description, CreatureMetadata creature, CreatureStack stack)
	{
		if (action == null || string.IsNullOrEmpty(template))
		{
			return description;
		}

		// Without a stack damage is shown for one creature; e.g. 2-4 damage on a stack of 10 shows
		// as "20-40", and equal bounds show as a single number.
		int count = stack ? stack.count : 1;

		if (action.damage.minValue == action.damage.maxValue)
		{
			description = description.Replace(template, (action.damage.minValue * count).ToString());
		}
		else
		{
			description = description.Replace(template, string.Format("{0}-{1}", action.damage.minValue * count, action.damage.maxValue * count));
		}
		
		if (!string.IsNullOrEmpty(range))
		{
			description = description.Replace(range, action.range.ToString());
		}
		
		if (freezeEffect != null && !string.IsNullOrEmpty(turns))
		{
			// Shows one less than the freeze effect's turn count, e.g. 3 turns appear as 2.
			description = description.Replace(turns, (freezeEffect.turns - 1).ToString());
		}

		if (levelConditional != null)
		{
			// Both level placeholders must be set; one alone is not replaced.
			if (!string.IsNullOrEmpty(minLevel) && !string.IsNullOrEmpty(maxLevel))
			{
				description = description.Replace(minLevel, levelConditional.minLevel.ToString());
				description = description.Replace(maxLevel, levelConditional.maxLevel.ToString());
			}
		}

		return description;
	}
}
