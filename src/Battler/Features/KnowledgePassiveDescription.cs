/*
 * Fills a passive's description with OffenseWeakEnemiesFeature's damage factor as a whole percent
 * and with its level. This happens only when both placeholders are set.
 */
using UnityEngine;

public class KnowledgePassiveDescription : CreaturePassiveDescription
{
    public CreaturePassive passive;
    public OffenseWeakEnemiesFeature feature;
    public string factor;
    public string level;

    public override string ProcessDescription(string passive, string description)
    {
        if (this.passive.id != passive || string.IsNullOrEmpty(factor) || string.IsNullOrEmpty(level))
            return description;

        // A damageFactor of 0.25 becomes 25.
        description = description.Replace(factor, System.Convert.ToInt32(Mathf.Abs(feature.damageFactor * 100)).ToString());
        description = description.Replace(level, feature.level.ToString());

        return description;
    }
}
