/*
 * Writes a melee action's stun chance into a passive's description, taken from the first
 * StunEffect entry in its effect list.
 */
using UnityEngine;

public class HeavySwordPassiveDescription : CreaturePassiveDescription
{
    public CreaturePassive passive;
    public ActionMelee feature;
    public string factor;

    public override string ProcessDescription(string passive, string description)
    {
        if (this.passive.id != passive || string.IsNullOrEmpty(factor) || feature.effects == null)
            return description;

        for (int i = 0; i < feature.effects.Length; i++)
        {
            var effect = feature.effects[i];
            if (effect.effect as StunEffect != null)
            {
                // The shown value is the distance of failurePercent from 100, so a failurePercent
                // of 70 is written as 30.
                description = description.Replace(factor, System.Convert.ToInt32(Mathf.Abs(effect.failurePercent - 100)).ToString());
                break;
            }
        }

        return description;
    }
}
