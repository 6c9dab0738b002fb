/*
 * Replaces templateDamage with the feature's factor as a rounded percentage, so 0.35 shows as 35.
 */
using UnityEngine;
using BravelandOnline;

public class CreaturePassiveProximityDamage : CreaturePassiveDescription
{
    public string templateDamage;
    public ProximityDamageFeature feature;

    public override string ProcessDescription(string passive, string description)
    {
        // There is no passive id check here, so any passive's description is processed.
        if (string.IsNullOrEmpty(templateDamage) || !feature)
            return description;

        description = description.Replace(templateDamage, Mathf.RoundToInt(feature.factor * 100).ToString());
        return description;
    }
}
