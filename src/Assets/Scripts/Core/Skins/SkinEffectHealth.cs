/*
 * Defines a skin bonus that raises a creature's maximum hit points by a percentage.
 */
using FixMath.NET;
using RalteNex;
using UnityEngine;

public class SkinEffectHealth : SkinEffectMetadata
{
    public float healthBonusPercentage;

    public override SkinEffect CreateEffect(SkinMetadata skin)
    {
        return new Effect(this, skin);
    }

    public override string GetDescription()
    {
        return string.Format(Localization.GetMessage("SkinEffectHealth.Health"), Mathf.RoundToInt(healthBonusPercentage * 100));
    }

    public class Effect : SkinEffect<SkinEffectHealth>
    {
        public Effect(SkinEffectHealth data, SkinMetadata skin) : base(data, skin)
        {
        }

        public override void Affect(CreatureAttributes attributes)
        {
            // The bonus is computed in fixed point and rounded; 200 hit points with a 0.1 bonus
            // add 20, giving 220.
            attributes.maxHitPoints += (int) (long)Fix64.Round((Fix64)(long)attributes.maxHitPoints * Utilities.ToFix64(data.healthBonusPercentage));
        }
    }
}
