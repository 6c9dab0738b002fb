/*
 * Writes RegenerationFeature's healValue into a passive's description. The absolute value is taken
 * without scaling, so -15 is written as 15.
 */
using UnityEngine;

public class RegenerationPassiveDescription : CreaturePassiveDescription
{
    public CreaturePassive passive;
    public RegenerationFeature feature;
    public string factor;

    public override string ProcessDescription(string passive, string description)
    {
        if (this.passive.id != passive || string.IsNullOrEmpty(factor))
            return description;

        description = description.Replace(factor, Mathf.Abs(feature.healValue).ToString());

        return description;
    }
}
