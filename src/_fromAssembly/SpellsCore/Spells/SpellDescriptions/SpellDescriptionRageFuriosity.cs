/*
 * Needs both placeholders set, or the text comes back unchanged. It fills template0 with the
 * level's attack factor as a rounded percentage and template1 with the effect's turn count.
 */
using System;
using UnityEngine;

public class SpellDescriptionRageFuriosity : SpellDescription
{
	public AttackEffect effect;

	public SpellAttackEffectConfigurator attack;

	public string template0;

	public string template1;

	public override string ProcessDescription(int level, int playerLevel, string description)
	{
		if (string.IsNullOrEmpty(template0) || string.IsNullOrEmpty(template1))
		{
			return description;
		}
		int turns = effect.turns;
		// For example, 0.4 becomes 40.
		int num = Mathf.RoundToInt(attack.levels[level] * 100f);
		description = description.Replace(template0, num.ToString());
		return description.Replace(template1, turns.ToString());
	}
}
