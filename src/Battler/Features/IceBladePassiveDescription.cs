/*
 * Fills a passive's description with the chance of the first SpeedEffect in a melee action, and
 * with the bonus of a separately assigned SpeedEffect.
 */
using UnityEngine;

public class IceBladePassiveDescription : CreaturePassiveDescription
{
    public CreaturePassive passive;
    public ActionMelee feature;
    public SpeedEffect speedEffect;

    public string factor;
    public string bonus;

    public override string ProcessDescription(string passive, string description)
    {
        if (this.passive.id != passive || string.IsNullOrEmpty(factor) || feature.effects == null)
            return description;

        for (int i = 0; i < feature.effects.Length; i++)
        {
            var effect = feature.effects[i];
            if (effect.effect as SpeedEffect != null)
            {
                // The chance is the distance from 100, so a failurePercent of 60 becomes 40.
                description = description.Replace(factor, System.Convert.ToInt32(Mathf.Abs(effect.failurePercent - 100)).ToString());
                break;
            }
        }

        // The bonus placeholder is filled whether or not the loop found a match, and it needs its
        // own speedEffect reference. A bonus of -2 is written as 2.
        if (this.speedEffect != null && !string.IsNullOrEmpty(bonus))
            description = description.Replace(bonus, Mathf.Abs(speedEffect.bonus).ToString());

        return description;
    }
}
