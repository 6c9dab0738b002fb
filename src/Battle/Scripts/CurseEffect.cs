/*
 * Makes its target take scaled damage while a turn-counted cookie lasts. The builder holds factor
 * and turns, and the nested effect applies the factor to each damage input the target receives.
 */
using FixMath.NET;
using RalteNex;

// Its target takes more damage (factor 0.3: 30% more) for some turns.
public class CurseEffect : CreatureStackEffectBuilder
{
    public const string Id = "Curse";

    public float factor;
    public int turns = 1;

    public override CreatureStackEffect CreateEffect()
    {
        return new Effect(this);
    }

    public override CreatureStackEffectCookie CreateEffectCookie()
    {
        // The indication is Negative even when factor is negative and the target takes less.
        return new TurnsEffectCookie(className.IfEmpty(Id), turns, CreatureStackEffectIndication.Negative);
    }

    class Effect : CreatureStackEffect<CurseEffect, TurnsEffectCookie>
    {
        public Effect(CurseEffect builder) : base(builder)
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

        public override void AffectTakenDamage(CreatureStack source, ActionBase action, ref DamageInput damage)
        {
            // The factor is added to one and multiplies any earlier factor. For example, 0.3 gives
            // ×1.3 and -0.2 gives ×0.8. It applies whatever the source or action.
            damage.damageFactor *= Fix64.One + builder.factor.ToFix64();
        }
    }
}
