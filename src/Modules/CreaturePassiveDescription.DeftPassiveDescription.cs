/*
 * Fills the chance and levels tokens in the matching passive's description from an EvasionFeature;
 * if either token is unset, nothing changes.
 */
using System;
using UnityEngine;

public class DeftPassiveDescription : CreaturePassiveDescription
{
    public CreaturePassive passive;
    public EvasionFeature feature;
    public string chance;
    public string levels;

    public override string ProcessDescription(string passive, string description)
    {
        if (this.passive.id != passive || string.IsNullOrEmpty(chance) || string.IsNullOrEmpty(levels))
            return description;

        description = description.Replace(chance, Convert.ToInt32(Mathf.Abs(feature.evasionProbability * 100)).ToString());
        // Levels appear as a range: minLevel 1 and maxLevel 5 give "1-5".
        description = description.Replace(levels, string.Format("{0}-{1}", feature.minLevel, feature.maxLevel));
        return description;
    }
}
