/*
 * Writes the defense factor effect's turns and, when the template is set, the part of the level
 * factor taken away as a percentage. Turns are replaced even when the template is empty.
 */
using System;
using UnityEngine;

public class SpellDescriptionDarknessDestroyArmor : SpellDescription {
    public SpellDefenseFactorEffectConfigurator effect;

    public DefenseFactorEffect defenseFactorEffect;

    public string template;

    public string turns;

    public override string ProcessDescription(int level, int playerLevel, string description) {
        if ((this.defenseFactorEffect != null) && !String.IsNullOrEmpty(this.turns)) {
            description = description.Replace(this.turns, this.defenseFactorEffect.turns.ToString());
        }
        if (String.IsNullOrEmpty(this.template)) {
            return description;
        }
        // The complement of the factor is shown, so 0.7 gives "30" and 1 gives "0".
        int destroyArmor = Mathf.RoundToInt((1f - this.effect.levels[level]) * 100f);
        return description.Replace(this.template, destroyArmor.ToString());
    }
}
