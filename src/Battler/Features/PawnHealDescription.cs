/*
 * Replaces the template in a passive's description with the heal action's value, using its default
 * ToString. Other passives or an empty template leave the text unchanged.
 */
using UnityEngine;

public class PawnHealDescription : CreaturePassiveDescription
{
    public CreaturePassive passive;
    public string template;
    public ActionHeal effect;

    public override string ProcessDescription(string passive, string description)
    {
        if (this.passive.id != passive || string.IsNullOrEmpty(template))
            return description;

        description = description.Replace(template, effect.value.ToString());

        return description;
    }
}
