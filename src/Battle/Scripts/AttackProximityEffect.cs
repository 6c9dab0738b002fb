/*
 * Builds a casted, turn-limited effect that raises the damage its target deals, but only through
 * touch attacks. The id comes from className, falling back to AttackProximity. A negative bonus
 * marks the cookie negative and lowers that damage instead.
 */
using FixMath.NET;
using RalteNex;

// Its target's attacks at close quarters (melee, or a shot at a neighbour) deal a share more damage (bonus 0.2: 20%) for some turns.
public class AttackProximityEffect : CreatureStackEffectBuilder
{
    public const string Id = "AttackProximity";

    public float bonus;
    public int turns = 1;

    public override CreatureStackEffect CreateEffect()
    {
        return new Effect(this);
    }

    public override CreatureStackEffectCookie CreateEffectCookie()
    {
        return new TurnsEffectCookie(className.IfEmpty(Id), turns, bonus < 0f ? CreatureStackEffectIndication.Negative : CreatureStackEffectIndication.Positive);
    }

    class Effect : CreatureStackEffect<AttackProximityEffect, TurnsEffectCookie>
    {
        public Effect(AttackProximityEffect builder) : base(builder)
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
            // Damage with no action, or from an action that is not a touch attack, keeps its
            // factor. With bonus 0.2, a factor of 1 becomes 1.2 in Fix64.
            if (action && action.isTouchAttack)
                damage.damageFactor *= Fix64.One + builder.bonus.ToFix64();
        }
    }
}
