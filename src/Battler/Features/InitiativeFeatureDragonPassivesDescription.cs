/*
 * Writes InitiativeFeatureDragon's minimum and maximum levels into a passive's description.
 */
using UnityEngine;

public class InitiativeFeatureDragonPassivesDescription : CreaturePassiveDescription
{
    public CreaturePassive passive;
    public InitiativeFeatureDragon feature;
    public string minLevel;
    public string maxLevel;

    public override string ProcessDescription(string passive, string description)
    {
        // An empty minLevel placeholder skips both replacements. An empty maxLevel skips only the
        // second one.
        if (this.passive.id != passive || string.IsNullOrEmpty(minLevel))
            return description;

        if (!string.IsNullOrEmpty(minLevel))
            description = description.Replace(minLevel, string.Format("{0}", feature.minLevel));

        if (!string.IsNullOrEmpty(maxLevel))
            description = description.Replace(maxLevel, string.Format("{0}", feature.maxLevel));

        return description;
    }
}
