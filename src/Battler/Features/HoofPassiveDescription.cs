/*
 * Shows a retaliation animation's extra damage as a percent in a passive's description.
 */
using UnityEngine;

public class HoofPassiveDescription : CreaturePassiveDescription
{
    public CreaturePassive passive;
    public string damageBonus;
    public ActionMeleeRetaliationAnimation effect;
    
    public override string ProcessDescription(string passive, string description)
    {
        if (this.passive.id != passive || effect == null)
            return description;

        if (!string.IsNullOrEmpty(damageBonus))
            description = description.Replace(damageBonus, string.Format("{0}", (this.effect.retaliationDamageFactor-1f)*100f));

        return description;
    }
}
