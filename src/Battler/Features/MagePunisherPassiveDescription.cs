/*
 * Shows MagePunisherFeature's factor in a passive's description as the percent it lies above or
 * below 1.
 */
using UnityEngine;

public class MagePunisherPassiveDescription : CreaturePassiveDescription
{
    public CreaturePassive passive;
    public MagePunisherFeature feature;
    public string factor;

    public override string ProcessDescription(string passive, string description)
    {
        if (this.passive.id != passive || string.IsNullOrEmpty(factor))
            return description;

        // The sign is dropped, so a factor of 1.5 gives 50 and a factor of 0.8 gives 20.
        description = description.Replace(factor, System.Convert.ToInt32(Mathf.Abs(feature.factor * 100f-100f)).ToString());

        return description;
    }
}
