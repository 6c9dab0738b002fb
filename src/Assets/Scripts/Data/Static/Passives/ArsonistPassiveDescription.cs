/*
 * Replaces the rounds placeholder in the matching passive's text with the burn length and the
 * declined word for round.
 */
using UnityEngine;
using RalteNex;
using System;

/// <summary>
/// Burn effect passive description. Uses 'rounds' pattern.
/// </summary>
public class ArsonistPassiveDescription : CreaturePassiveDescription
{

	public CreaturePassive passive;
	public string templateRounds;
	public BurnEffect effect;

	public override string ProcessDescription (string passive, string description)
	{
		if (this.passive.id != passive || effect == null)
		{
			return description;
		}
		if (!string.IsNullOrEmpty (templateRounds))
		{
			// Example: 3 turns gives "3" followed by whichever localized round form Decline picks
			// for 3.
			description = description.Replace (templateRounds, string.Format ("{0} {1}", effect.turns, effect.turns.Decline (Localization.GetMessage ("Common.Round"), Localization.GetMessage ("Common.RoundGenitive"), Localization.GetMessage ("Common.RoundGenitivePlural"))));
		}
		return description;
	}
}
