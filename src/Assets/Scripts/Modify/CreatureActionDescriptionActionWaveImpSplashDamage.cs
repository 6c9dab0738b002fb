/*
 * Fills the wave and splash damage placeholders of an imp splash wave action, each scaled by the
 * stack's creature count and shown as one number or as a "min-max" range.
 */
using System;
using UnityEngine;

public class CreatureActionDescriptionActionWaveImpSplashDamage : CreatureActionDescription
{
	public ActionWaveSplashImp action;
	public string templateWave;
	public string templateSplash;

	public override string ProcessDescription(string description, CreatureMetadata creature, CreatureStack stack)
	{
		if (action == null)
		{
			return description;
		}
		
		int count = stack ? stack.count : 1;
		
		// Each placeholder is handled on its own, so either can be left empty; e.g. splash 1-3 on
		// 4 creatures shows "4-12".
		if (!string.IsNullOrEmpty(templateWave))
		{
			if (action.damage.minValue == action.damage.maxValue)
			{
				description = description.Replace(templateWave, (action.damage.minValue * count).ToString());
			}
			else
			{
				description = description.Replace(templateWave, string.Format("{0}-{1}", action.damage.minValue * count, action.damage.maxValue * count));
			}
		}

		if (!string.IsNullOrEmpty(templateSplash))
		{
			if (action.splashDamage.minValue == action.splashDamage.maxValue)
			{
				description = description.Replace(templateSplash, (action.splashDamage.minValue * count).ToString());
			}
			else
			{
				description = description.Replace(templateSplash, string.Format("{0}-{1}", action.splashDamage.minValue * count, action.splashDamage.maxValue * count));
			}
		}

		return description;
	}

}
