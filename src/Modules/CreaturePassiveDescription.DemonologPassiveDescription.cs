/*
 * Fills the damage-bonus tokens in the matching passive's description from a DamageFeatureDemons.
 * Each token is replaced only if it is set, and nothing happens without an effect.
 */
using System;
using UnityEngine;

public class DemonologPassiveDescription : CreaturePassiveDescription
{
    public CreaturePassive passive;
    public string damageBonus;
    public string maxBonus;
    public DamageFeatureDemons effect;

    public override string ProcessDescription(string passive, string description)
    {
        if (this.passive.id != passive || effect == null)
            return description;

        // Scaled by 100 without rounding, so 0.125 shows as 12.5.
        if (!string.IsNullOrEmpty(damageBonus))
            description = description.Replace(damageBonus, string.Format("{0}", effect.damageBonus * 100));

        if (!string.IsNullOrEmpty(maxBonus))
            description = description.Replace(maxBonus, string.Format("{0}", effect.maxDamageBonus * 100));

        return description;
    }
}
