/*
 * Replaces the template in the matching passive's text with the effect's bonus as a whole-number
 * percentage.
 */
using System;
using UnityEngine;

/// <summary>
/// Attack effect description using bonus * 100 with 'template'.
/// </summary>
public class AttackEffectDescription : CreaturePassiveDescription
{
	public CreaturePassive passive;
	public AttackEffect effect;
	public string template;

	public override string ProcessDescription(string passive, string description)
	{
		if (this.passive.id != passive || string.IsNullOrEmpty(template))
		{
			return description;
		}
		// The absolute value is shown, so a bonus of -0.2 becomes "20".
		return description.Replace(template, Mathf.Abs(effect.bonus * 100f).ToString());
	}
}
