/*
 * Replaces the factor token in the matching passive's description with the factor's distance from
 * 100 percent, so 1.4 and 0.6 both show as 40.
 */
using System;
using BravelandOnline;
using UnityEngine;

public class CrusherPassiveDescription : CreaturePassiveDescription
{
    public CreaturePassive passive;
    public StonePunisherFeature feature;
    public string factor;

    public override string ProcessDescription(string passive, string description)
    {
        if (this.passive.id != passive || string.IsNullOrEmpty(factor))
            return description;

        description = description.Replace(factor, Convert.ToInt32(Mathf.Abs(feature.factor * 100 - 100)).ToString());
        return description;
    }
}
