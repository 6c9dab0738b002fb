/*
 * Fills a creature action description with backfire numbers. The damage placeholder gets the
 * action's damage, computed from the stack when one is given. The bonus and turns placeholders get
 * the attack effect's percentage and duration.
 */
using UnityEngine;
using RalteNex;

public class CreatureActionDescriptionBuffBackFire : CreatureActionDescription {

	public string damageTemplate;
	public string bonus;
	public string turns;
	public ActionBuffBackfire action;
	public AttackEffect attackEffect;

	public override string ProcessDescription(string description, CreatureMetadata creature, CreatureStack stack) {
		if (string.IsNullOrEmpty(damageTemplate)) return description;
		if (!action) return description;

		if (action.damagePerUnit > 0) {
			// Without a stack the raw per-unit damage is shown; with one, GetDamage computes the
			// value.
			int damage = stack ? action.GetDamage(stack) : action.damagePerUnit;
			description = description.Replace(damageTemplate, damage.ToString());
		}

		if (attackEffect != null) {
			if (!string.IsNullOrEmpty(bonus) && !string.IsNullOrEmpty(turns)) { 
				// A bonus of 0.25 is written as 25.
				int bonusP = System.Convert.ToInt32(attackEffect.bonus * 100f);
				description = description.Replace(bonus, bonusP.ToString());
				description = description.Replace(turns, attackEffect.turns.ToString());
			}
		}
			
		return description;
	}
}
