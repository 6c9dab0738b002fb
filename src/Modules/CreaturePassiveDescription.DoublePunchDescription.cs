/*
 * Replaces the chance token in the matching passive's description with the feature's success
 * factor as a whole percentage, so 0.15 shows as 15.
 */
using System;
using UnityEngine;

public class DoublePunchPassiveDescription : CreaturePassiveDescription
{
    public CreaturePassive passive;
    public DoublePunchFeature feature;
    public string chance;

    public override string ProcessDescription(string passive, string description)
    {
        if (this.passive.id != passive || string.IsNullOrEmpty(chance))
            return description;

        description = description.Replace(chance, Convert.ToInt32(Mathf.Abs(feature.successFactor * 100)).ToString());
        return description;
    }
}
