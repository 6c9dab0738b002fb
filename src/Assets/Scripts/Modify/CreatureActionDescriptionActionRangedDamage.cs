/*
 * Fills a ranged action's description with stack-scaled damage, range, stun duration and the stun
 * builder's maximum level, each only when its placeholder text is set.
 */
using System;
using UnityEngine;

public class CreatureActionDescriptionActionRangedDamage : CreatureActionDescription 
{
	public ActionRanged action;
	public StunEffect stunEffect;
	public LevelConditionalEffectBuilder stunEffectBuilder;
	public string template;
	public string range;
	public string turns;
	public string level;
	
	public override string ProcessDescription(string description, CreatureMetadata creature, CreatureStack stack)
	{
		// Damage is written only when the action's maximum damage is above zero, so on a
		// non-damaging ranged action the damage placeholder stays in the text.
		if (!string.IsNullOrEmpty(template) && action.damage.maxValue > 0)
		{
			int count = stack ? stack.count : 1;

			if (action.damage.minValue == action.damage.maxValue)
			{
				description = description.Replace(template, (action.damage.minValue * count).ToString());
			}
			else
			{
				description = description.Replace(template, string.Format("{0}-{1}", action.damage.minValue * count, action.damage.maxValue * count));
			}
		}
		
		if (!string.IsNullOrEmpty(range))
		{
			// Range is shown one less than stored, e.g. 5 appears as 4; stun turns below are
			// reduced the same way.
			description = description.Replace(range, (action.range - 1).ToString());
		}
		
		if (stunEffect != null && !string.IsNullOrEmpty(turns))
		{
			description = description.Replace(turns, (stunEffect.turns - 1).ToString());
		}
		
		if (stunEffectBuilder != null && stunEffectBuilder.effect as StunEffect != null)
		{
			if (!string.IsNullOrEmpty(level))
			{
				description = description.Replace(level, stunEffectBuilder.maxLevel.ToString());
			}
		}

		return description;
	}
}
