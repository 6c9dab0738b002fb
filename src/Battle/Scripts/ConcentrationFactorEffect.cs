/*
 * Narrows the damage range its target deals, from below, while a turn-counted cookie lasts. The
 * builder holds factor and turns, and the nested effect reads them through its builder when damage
 * is dealt.
 */
using RalteNex;

// Its target's lowest damage rises toward its highest (factor 1: always the highest) for some turns.
public class ConcentrationFactorEffect : CreatureStackEffectBuilder
{
    public const string Id = "Concentration";

    public float factor;
    public int turns = 1;

    public override CreatureStackEffect CreateEffect()
    {
        return new Effect(this);
    }

    public override CreatureStackEffectCookie CreateEffectCookie()
    {
        // The indication is always Positive, whatever the factor.
        return new TurnsEffectCookie(className.IfEmpty(Id), turns, CreatureStackEffectIndication.Positive);
    }

    class Effect : CreatureStackEffect<ConcentrationFactorEffect, TurnsEffectCookie>
    {
        public Effect(ConcentrationFactorEffect builder) : base(builder)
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

        public override void AffectDealtDamage(ActionBase action, CreatureStack target, ref DamageInput damage)
        {
            // Only minValue moves, toward maxValue, and maxValue is left as it is. The change
            // applies to every damage this stack deals, whatever the action or target.
            damage.minValue = PPUtilities.LerpInt(damage.minValue, damage.maxValue, builder.factor);
        }
    }
}
