/*
 * Fills a ranged silencing action's description with its stack-scaled damage, its range, the
 * silence duration and the silence builder's maximum level.
 */
using System;
using UnityEngine;

public class CreatureActionDescriptionActionRangedSilence : CreatureActionDescription 
{
	public ActionRanged action;
	public SilenceEffect silenceEffect;
	public LevelConditionalEffectBuilder silenceEffectBuilder;
	public string template;
	public string range;
	public string turns;
	public string level;
	
	public override string ProcessDescription(string description, CreatureMetadata creature, CreatureStack stack)
	{
		// Skipped when maximum damage is zero or less, so a silence-only attack leaves its damage
		// placeholder untouched.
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
			// Range is shown minus one, e.g. 4 as 3.
			description = description.Replace(range, (action.range - 1).ToString());
		}
		
		if (silenceEffect != null && !string.IsNullOrEmpty(turns))
		{
			// Unlike the stun descriptions, the silence turn count is written as stored, without
			// subtracting one.
			description = description.Replace(turns, silenceEffect.turns.ToString());
		}
		
		if (silenceEffectBuilder != null && silenceEffectBuilder.effect as SilenceEffect != null)
		{
			if (!string.IsNullOrEmpty(level))
			{
				description = description.Replace(level, silenceEffectBuilder.maxLevel.ToString());
			}
		}
		
		return description;
	}
}
