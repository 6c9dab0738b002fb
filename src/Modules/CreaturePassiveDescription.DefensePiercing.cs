/*
 * Replaces the pierce token in the matching passive's description with the feature's pierce as a
 * percentage.
 */
using System;
using UnityEngine;

public class DefencePiercingPassiveDescription : CreaturePassiveDescription
{
    public CreaturePassive passive;
    public DefensePiercingFeature feature;
    public string pierce;

    public override string ProcessDescription(string passive, string description)
    {
        if (this.passive.id != passive || string.IsNullOrEmpty(pierce))
            return description;

        // A pierce of 0.25 becomes 25.
        description = description.Replace(pierce, Convert.ToInt32(Mathf.Abs(feature.pierce * 100)).ToString());
        return description;
    }
}
