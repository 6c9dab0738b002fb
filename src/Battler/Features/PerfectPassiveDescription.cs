/*
 * Fills three placeholders in a passive's description from ReceiveRetaliationFeature: the
 * retaliation percent and the minimum and maximum levels.
 */
using UnityEngine;

public class PerfectPassiveDescription : CreaturePassiveDescription
{
    public CreaturePassive passive;
    public ReceiveRetaliationFeature feature;

    public string percent;
    public string minLevel;
    public string maxLevel;

    public override string ProcessDescription(string passive, string description)
    {
        // All three placeholders must be non-empty. If any one is empty, none of them is replaced.
        if (this.passive.id != passive || string.IsNullOrEmpty(percent) || string.IsNullOrEmpty(minLevel) || string.IsNullOrEmpty(maxLevel))
            return description;

        description = description.Replace(percent, feature.receiveRetaliationPercent.ToString());
        description = description.Replace(minLevel, feature.minLevel.ToString());
        description = description.Replace(maxLevel, feature.maxLevel.ToString());

        return description;
    }
}
