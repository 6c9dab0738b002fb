/*
 * Writes ActionRangedShotgun's reduceFactor and rangeReduce into a passive's description with
 * default formatting and no scaling. Both placeholders are required.
 */
using UnityEngine;

public class RiflePassiveDescription : CreaturePassiveDescription
{
    public CreaturePassive passive;
    public ActionRangedShotgun feature;
    public string factor;
    public string range;

    public override string ProcessDescription(string passive, string description)
    {
        if (this.passive.id != passive || string.IsNullOrEmpty(factor) || string.IsNullOrEmpty(range))
            return description;
 
        description = description.Replace(factor, feature.reduceFactor.ToString());
        description = description.Replace(range, feature.rangeReduce.ToString());

        return description;
    }
}
