/*
 * Writes a burst effect's speed bonus, damage bonus and defence bonus into the description; the
 * two fractional bonuses become whole percentages without sign.
 */
using UnityEngine;
using RalteNex;

public class CreatureActionDescriptionBurstEffect : CreatureActionDescription {

	public BurstEffect effect;

	public string speed;
	public string damage;
	public string defense;

	public override string ProcessDescription(string description, CreatureMetadata creature, CreatureStack stack) {
		if (effect == null) return description;

		if (!string.IsNullOrEmpty(speed)) {
			description = description.Replace(
				speed, effect.speedBonus.ToString());
		}
		if (!string.IsNullOrEmpty(damage)) {
			// Mathf.Abs drops the sign, so -0.2 and 0.2 both print 20, and the wording must carry
			// the direction.
			int damageP = System.Convert.ToInt32(Mathf.Abs(effect.damageBonus * 100f));
			description = description.Replace(
				damage, damageP.ToString());
		}
		if (!string.IsNullOrEmpty(defense)) {
			int defenseP = System.Convert.ToInt32(Mathf.Abs(effect.defenceBonus * 100f));
			description = description.Replace(
				defense, defenseP.ToString());
		}
		return description;
	}
}
