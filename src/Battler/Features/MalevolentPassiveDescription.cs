/*
 * Writes MalevolentFeature's deltaIncrease and maxIncreases into a passive's description without
 * scaling. Both placeholders must be non-empty, otherwise the text is returned unchanged.
 */
using UnityEngine;

public class MalevolentPassiveDescription : CreaturePassiveDescription
{
    public CreaturePassive passive;
    public MalevolentFeature feature;
    public string increase;
    public string maxfactor;

    public override string ProcessDescription(string passive, string description)
    {
        if (this.passive.id != passive || string.IsNullOrEmpty(increase) || string.IsNullOrEmpty(maxfactor))
            return description;

        description = description.Replace(increase, feature.deltaIncrease.ToString());
        description = description.Replace(maxfactor, feature.maxIncreases.ToString());

        return description;
    }
}
