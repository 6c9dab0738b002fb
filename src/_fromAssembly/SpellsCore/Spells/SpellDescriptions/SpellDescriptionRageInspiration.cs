/*
 * Returns the text untouched when template0 or the attack configurator is missing. The initiative
 * bonus and turns are filled only when the effect and both placeholders are set. template0
 * receives the level's attack factor as a rounded percentage.
 */
using System;
using UnityEngine;

public class SpellDescriptionRageInspiration : SpellDescription
{
	public SpellAttackEffectConfigurator attackConfigurator;

	public InitiativeEffect initiativeEffect;

	public string template0;

	public string initiative;

	public string turns;

	public override string ProcessDescription(int level, int playerLevel, string description)
	{
		if (string.IsNullOrEmpty(template0) || attackConfigurator == null)
		{
			return description;
		}
		if (initiativeEffect != null && !string.IsNullOrEmpty(initiative) && !string.IsNullOrEmpty(turns))
		{
			description = description.Replace(initiative, initiativeEffect.initiativeBonus.ToString());
			description = description.Replace(turns, initiativeEffect.turns.ToString());
		}
		// For example, 0.15 × 100 rounds to 15.
		int num = Mathf.RoundToInt(attackConfigurator.levels[level] * 100f);
		string result = description.Replace(template0, num.ToString());
		return result;
	}
}
