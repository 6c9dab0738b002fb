/*
 * Fills the damageBonus and maxBonus placeholders in the Archdemon passive's text from the linked
 * damage feature, as percentages. Text for any other passive, or with no feature linked, is
 * returned unchanged.
 */
using UnityEngine;
using RalteNex;
using System;

/// <summary>
/// Archdemon passive description. Uses 'damageBonus' and 'maxBonus' patterns.
/// </summary>
public class ArchdemonPassiveDescription : CreaturePassiveDescription
{
	public CreaturePassive passive;
	public string damageBonus;
	public string maxBonus;
	public DamageFeatureArchdemon effect;

	public override string ProcessDescription (string passive, string description)
	{
		if (this.passive.id != passive || effect == null)
		{
			return description;
		}
		if (!string.IsNullOrEmpty (damageBonus))
		{
			description = description.Replace (damageBonus, string.Format ("{0}", effect.damageBonus * 100f));
		}
		if (!string.IsNullOrEmpty (maxBonus))
		{
			// Maximum equals per-step bonus times maxIncreases times 100. Example: 0.05 and 4 give
			// 20.
			description = description.Replace (maxBonus, string.Format ("{0}", effect.damageBonus * effect.maxIncreases * 100f));
		}
		return description;
	}
}
