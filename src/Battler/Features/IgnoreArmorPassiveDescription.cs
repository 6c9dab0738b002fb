/*
 * Replaces a passive's factor placeholder with DefensePiercingFeature's pierce, shown as a whole
 * percent.
 */
using UnityEngine;

public class IgnoreArmorPassiveDescription : CreaturePassiveDescription
{
    public CreaturePassive passive;
    public DefensePiercingFeature feature;
    public string factor;

    public override string ProcessDescription(string passive, string description)
    {
        if (this.passive.id != passive || string.IsNullOrEmpty(factor))
            return description;

        // A pierce of 0.3 or -0.3 is written as 30.
        description = description.Replace(factor, System.Convert.ToInt32(Mathf.Abs(this.feature.pierce * 100)).ToString());

        return description;
    }
}
