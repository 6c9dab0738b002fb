/*
 * Replaces the turns token with the attack effect's turns and "#X#" with the unsigned attack value
 * for the spell level times 100, so -0.5 shows "50".
 */
using System;
using UnityEngine;

public class SpellDescriptionAttack : SpellDescription {
    public SpellAttackEffectConfigurator attackConfigurator;

    public AttackEffect attackEffect;

    public string turns;

    public override string ProcessDescription(int level, int playerLevel, string description) {
        if ((this.attackEffect != null) && !String.IsNullOrEmpty(this.turns)) {
            description = description.Replace(this.turns, this.attackEffect.turns.ToString());
        }
        return description.Replace("#X#", (Mathf.Abs(this.attackConfigurator.levels[level]) * 100f).ToString());
    }
}
