/*
 * Writes LazyFeature's probability as a percent, and its speed bonus as it is, into a passive's
 * description.
 */
using UnityEngine;

public class LazyPassiveDescription : CreaturePassiveDescription
{
    public CreaturePassive passive;
    public LazyFeature feature;
    public string chance;
    public string speed;

    public override string ProcessDescription(string passive, string description)
    {
        if (this.passive.id != passive || string.IsNullOrEmpty(chance) || string.IsNullOrEmpty(speed))
            return description;

        // A probability of 0.2 gives 20. The speedBonus uses its default ToString and is not
        // scaled.
        description = description.Replace(chance, System.Convert.ToInt32(Mathf.Abs(feature.probability*100)).ToString());
        description = description.Replace(speed, feature.speedBonus.ToString());

        return description;
    }
}
