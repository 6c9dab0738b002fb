/*
 * Replaces the factor token in the matching passive's description with the healer action's dispel
 * chance as a whole percentage, so 0.4 shows as 40.
 */
using BravelandOnline;
using UnityEngine;
using System;

public class DispelPassiveDescription : CreaturePassiveDescription
{
    public CreaturePassive passive;
    public ActionRangedHealer feature;
    public string factor;

    public override string ProcessDescription(string passive, string description)
    {
        if (this.passive.id != passive || string.IsNullOrEmpty(factor))
            return description;

        description = description.Replace(factor, Convert.ToInt32(Mathf.Abs(feature.dispelChance * 100)).ToString());
        return description;
    }
}
