/*
 * Multiplies both of its target's defence factors by one share while a turn-counted cookie lasts.
 * The builder holds factor and turns, and the nested effect applies the share when attributes are
 * computed.
 */
using FixMath.NET;
using RalteNex;

// Its target's defence counts for a share (factor 0.6: 60%) for some turns.
public class DefenseFactorEffect : CreatureStackEffectBuilder
{
    public const string Id = "DefenseFactor";

    public float factor = 1f;
    public int turns = 1;

    public override CreatureStackEffect CreateEffect()
    {
        return new Effect(this);
    }

    public override CreatureStackEffectCookie CreateEffectCookie()
    {
        // The indication is Negative only below 1. The default factor of 1 changes nothing but
        // still shows as Positive.
        return new TurnsEffectCookie(className.IfEmpty(Id), turns, factor < 1f ? CreatureStackEffectIndication.Negative : CreatureStackEffectIndication.Positive);
    }

    class Effect : CreatureStackEffect<DefenseFactorEffect, TurnsEffectCookie>
    {
        public Effect(DefenseFactorEffect builder) : base(builder)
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
            // Unlike the bonus effects, the factor is used as it stands, not added to one. A
            // factor of 1 keeps defence, and 0 cancels it.
            Fix64 factor = builder.factor.ToFix64();
            attributes.physicalDefenseFactor *= factor;
            attributes.magicalDefenseFactor *= factor;
        }
    }
}
