/*
 * Defines a skin bonus that adds a percentage to a creature's damage factor in fixed point and
 * describes it as a whole percent; for example, 0.15 shows as 15 and adds 0.15 to damageFactor.
 */
using RalteNex;
using UnityEngine;

public class SkinEffectAttack : SkinEffectMetadata
{
    public float attackBonusPercentage;

    public override SkinEffect CreateEffect(SkinMetadata skin)
    {
        return new Effect(this, skin);
    }

    public override string GetDescription()
    {
        return string.Format(Localization.GetMessage("SkinEffectAttack.Damage"), Mathf.RoundToInt(attackBonusPercentage * 100));
    }

    public class Effect : SkinEffect<SkinEffectAttack>
    {
        public Effect(SkinEffectAttack data, SkinMetadata skin) : base(data, skin)
        {
        }

        public override void Affect(CreatureAttributes attributes)
        {
            attributes.damageFactor += Utilities.ToFix64(data.attackBonusPercentage);
        }
    }
}
