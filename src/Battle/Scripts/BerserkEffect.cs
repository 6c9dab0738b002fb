/*
 * Builds a casted, turn-limited effect that counts as negative for its target. While active, the
 * effect adds to the target's Berserk count in the custom attributes and multiplies its damage
 * factor by one plus bonus. The id comes from className, falling back to Berserk.
 */
using FixMath.NET;
using LitJson;
using RalteNex;

// Its target goes berserk for some turns: everyone is its enemy and it is everyone's, and it hits a share harder (bonus 0.3: 30%).
public class BerserkEffect : CreatureStackEffectBuilder
{
    public const string Id = "Berserk";

    public float bonus;
    public int turns = 1;

    public override CreatureStackEffect CreateEffect()
    {
        return new Effect(this);
    }

    public override CreatureStackEffectCookie CreateEffectCookie()
    {
        return new TurnsEffectCookie(className.IfEmpty(Id), turns, CreatureStackEffectIndication.Negative);
    }

    class Effect : CreatureStackEffect<BerserkEffect, TurnsEffectCookie>
    {
        public Effect(BerserkEffect builder) : base(builder)
        {
        }

        public override string id
        {
            get { return builder.className.IfEmpty(Id); }
        }

        public override CreatureStackEffectType type
        {
            get { return CreatureStackEffectType.Casted; }
        }

        public override void Affect(CreatureAttributes attributes)
        {
            // Adds one to the count rather than setting a flag, so each active berserk effect adds
            // its own share.
            attributes.custom[CreatureAttributes.Berserk] = attributes.custom.Int(CreatureAttributes.Berserk) + 1;
            // With bonus 0.3, the damage factor is scaled by 1.3 in Fix64.
            attributes.damageFactor *= Fix64.One + builder.bonus.ToFix64();
        }
    }
}
