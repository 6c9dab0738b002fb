/*
 * Fills a passive's description with HotBloodFeature's per-step increase and its total cap, both
 * as whole percents.
 */
using UnityEngine;

public class HotBloodedPassiveDescription : CreaturePassiveDescription
{
    public HotBloodFeature feature;
    public CreaturePassive passive;
    public string increase;
    public string maxfactor;

    public override string ProcessDescription(string passive, string description)
    {
        if (this.passive.id != passive || string.IsNullOrEmpty(increase) || string.IsNullOrEmpty(maxfactor))
            return description;

        description = description.Replace(increase, System.Convert.ToInt32(Mathf.Abs(this.feature.deltaIncreaseFactor*100f)).ToString());
        // The cap is the step size times the number of steps. For example, deltaIncreaseFactor 0.1
        // with maxIncreases 5 gives 50 here and 10 for the increase placeholder.
        description = description.Replace(maxfactor, System.Convert.ToInt32(Mathf.Abs(feature.maxIncreases* feature.deltaIncreaseFactor * 100f)).ToString());

        return description;
    }
}
