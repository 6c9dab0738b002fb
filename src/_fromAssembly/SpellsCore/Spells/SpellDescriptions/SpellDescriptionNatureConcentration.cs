/*
 * Fills turns from the concentration effect when both are set. Then, if template is set, it fills
 * template with the level's factor as a rounded percentage.
 */
using System;
using UnityEngine;

public class SpellDescriptionNatureConcentration : SpellDescription
{
	public SpellConcentrationFactorEffectConfigurator effect;

	public ConcentrationFactorEffect factorEffect;

	public string template;

	public string turns;

	public override string ProcessDescription(int level, int playerLevel, string description)
	{
		if (factorEffect != null && !string.IsNullOrEmpty(turns))
		{
			description = description.Replace(turns, factorEffect.turns.ToString());
		}
		if (string.IsNullOrEmpty(template))
		{
			return description;
		}
		// For example, 0.33 × 100 = 33 after rounding to the nearest integer.
		int num = Mathf.RoundToInt(effect.levels[level] * 100f);
		return description.Replace(template, num.ToString());
	}
}
