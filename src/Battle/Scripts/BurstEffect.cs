/*
 * Gives its target a speed bonus and scales its damage and both of its defence factors while a
 * turn-counted cookie lasts. The builder component holds the settings, CreateEffect makes the
 * effect that reads them, and CreateEffectCookie makes the cookie for each application.
 */
using FixMath.NET;
using RalteNex;

// A burst: its target moves further and hits harder, and its defence counts for more or less, for some turns.
public class BurstEffect : CreatureStackEffectBuilder
{
    public const string Id = "Burst";

    public int speedBonus;
    public float damageBonus;
    public float defenceBonus;
    public int turns = 1;

    public override CreatureStackEffect CreateEffect()
    {
        return new Effect(this);
    }

    public override CreatureStackEffectCookie CreateEffectCookie()
    {
        // The indication is Both when defenceBonus is negative, a buff with a drawback, and
        // Positive otherwise. The cookie's id uses the same expression as the effect's id.
        return new TurnsEffectCookie(className.IfEmpty(Id), turns, defenceBonus < 0f ? CreatureStackEffectIndication.Both : CreatureStackEffectIndication.Positive);
    }

    class Effect : CreatureStackEffect<BurstEffect, TurnsEffectCookie>
    {
        public Effect(BurstEffect builder) : base(builder)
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
            attributes.speed += builder.speedBonus;
            // Bonuses are fractions added to one, and the result multiplies the factor so other
            // effects' factors are kept. For example, damageBonus 0.25 gives ×1.25.
            attributes.damageFactor *= Fix64.One + builder.damageBonus.ToFix64();
            // This is computed once and applied to both defences. A defenceBonus of -0.5 halves
            // each defence.
            Fix64 defence = Fix64.One + builder.defenceBonus.ToFix64();
            attributes.physicalDefenseFactor *= defence;
            attributes.magicalDefenseFactor *= defence;
        }
    }
}
