/*
 * Fills a passive's description with RootingFeature's per-step increase and its total over
 * maxIncreases, both unscaled.
 */
using UnityEngine;

public class RootingPassiveDescription : CreaturePassiveDescription
{
    public CreaturePassive passive;
    public RootingFeature feature;
    public string increase;
    public string maxfactor;

    public override string ProcessDescription(string passive, string description)
    {
        if (this.passive.id != passive || string.IsNullOrEmpty(increase) || string.IsNullOrEmpty(maxfactor))
            return description;

        description = description.Replace(increase, feature.deltaIncreaseFactor.ToString());
        // The total is the float product, so deltaIncreaseFactor 0.25 with maxIncreases 4 is
        // written as 1.
        description = description.Replace(maxfactor, (feature.deltaIncreaseFactor * feature.maxIncreases).ToString());

        return description;
    }
}
