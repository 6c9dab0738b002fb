/*
 * Fills up to three placeholders: the speed bonus as an absolute value, the attack effect's turns,
 * and the level's attack factor as a rounded absolute percentage.
 */
using System;
using UnityEngine;

public class SpellDescriptionNatureSlow : SpellDescription
{
	public SpellAttackEffectConfigurator effect;

	public AttackEffect attackEffect;

	public SpeedEffect speedEffect;

	public string template;

	public string speed;

	public string turns;

	public override string ProcessDescription(int level, int playerLevel, string description)
	{
		if (speedEffect != null && !string.IsNullOrEmpty(speed))
		{
			description = description.Replace(speed, Mathf.Abs(speedEffect.bonus).ToString());
		}
		if (attackEffect != null && !string.IsNullOrEmpty(turns))
		{
			description = description.Replace(turns, attackEffect.turns.ToString());
		}
		if (string.IsNullOrEmpty(template))
		{
			return description;
		}
		// A negative factor shows as positive: -0.25 becomes 25.
		int num = Mathf.RoundToInt(Mathf.Abs(effect.levels[level] * 100f));
		return description.Replace(template, num.ToString());
	}
}
