/*
 * Fills the maxInitiativeBonus token in the matching passive's description. The value is inserted
 * as is, without the percent scaling the other descriptions use.
 */
using System;
using UnityEngine;

public class DruidPassiveDescription : CreaturePassiveDescription
{
    public CreaturePassive passive;
    public string maxInitiativeBonus;
    public InitiativeFeatureAnimal effect;

    public override string ProcessDescription(string passive, string description)
    {
        if (this.passive.id != passive || effect == null)
            return description;

        if (!string.IsNullOrEmpty(maxInitiativeBonus))
            description = description.Replace(maxInitiativeBonus, string.Format("{0}", effect.maxInitiativeBonus));

        return description;
    }
}
