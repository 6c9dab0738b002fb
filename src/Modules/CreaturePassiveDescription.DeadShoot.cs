/*
 * Fills the factor and range tokens in the matching passive's description from a DeadShootFeature.
 */
using System;
using UnityEngine;

public class DeadShootPassiveDescription : CreaturePassiveDescription
{
    public CreaturePassive passive;
    public DeadShootFeature feature;
    public string factor;
    public string range;

    public override string ProcessDescription(string passive, string description)
    {
        if (this.passive.id != passive || string.IsNullOrEmpty(factor) || string.IsNullOrEmpty(range))
            return description;

        // Shown as the distance from 100 percent, so a factor of 0.7 or of 1.3 both become 30.
        description = description.Replace(factor, Convert.ToInt32(Mathf.Abs(feature.factor * 100 - 100)).ToString());
        description = description.Replace(range, feature.range.ToString());
        return description;
    }
}
