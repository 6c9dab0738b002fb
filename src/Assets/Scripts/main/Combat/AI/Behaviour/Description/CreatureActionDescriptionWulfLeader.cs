/*
 * Fills an initiative-buff description, and it needs both the initiative effect and the template
 * token before anything is replaced. After the unsigned initiative bonus, it optionally adds the
 * effect's turns, the random buff's min and max target counts (only when both tokens are set), and
 * the attack effect's bonus as a percentage.
 */
using System;
using UnityEngine;

public class CreatureActionDescriptionWulfLeader : CreatureActionDescription {
    public InitiativeEffect effect;

    public ActionBuffRandomWulfLeader actionBuff;

    public AttackEffect attackEffect;

    public string template;

    public string turns;

    public string minTargets;

    public string maxTargets;

    public string weakness;

    public override string ProcessDescription(string description, CreatureMetadata creature, CreatureStack stack) {
        if ((this.effect == null) || String.IsNullOrEmpty(this.template)) {
            return description;
        }
        // Abs drops the sign, so a bonus of -3 is written as "3".
        int val = Mathf.Abs(this.effect.initiativeBonus);
        description = description.Replace(this.template, val.ToString());
        if (!String.IsNullOrEmpty(this.turns)) {
            description = description.Replace(this.turns, this.effect.turns.ToString());
        }
        if ((this.actionBuff != null) && !String.IsNullOrEmpty(this.minTargets) && !String.IsNullOrEmpty(this.maxTargets)) {
            description = description.Replace(this.minTargets, this.actionBuff.minTargets.ToString());

            description = description.Replace(this.maxTargets, this.actionBuff.maxTargets.ToString());
        }
        if ((this.attackEffect != null) && !String.IsNullOrEmpty(this.weakness)) {
            // The attack bonus is a fraction, so -0.15 becomes 15. Convert.ToInt32 rounds a float
            // to the nearest integer, with halves going to the even one.
            int val2 = Convert.ToInt32(Mathf.Abs(this.attackEffect.bonus * 100f));
            description = description.Replace(this.weakness, val2.ToString());
        }
        return description;
    }
}
