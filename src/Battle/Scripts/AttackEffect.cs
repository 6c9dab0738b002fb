/*
 * Builds a casted effect that multiplies its target's damage factor by one plus bonus, for the
 * number of turns a TurnsEffectCookie counts. The cookie and the effect both take className as
 * their id, or Attack when it is empty. The cookie shows as negative only when bonus is below
 * zero.
 */
using FixMath.NET;
using RalteNex;

// Changes the damage its target deals by a share (bonus 0.2: 20% more) for some turns.
public class AttackEffect : CreatureStackEffectBuilder
{
    public const string Id = "Attack";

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

    class Effect : CreatureStackEffect<AttackEffect, TurnsEffectCookie>
    {
        public Effect(AttackEffect builder) : base(builder)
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
            // The bonus is converted to Fix64 before multiplying: bonus -0.25 scales the factor by
            // 0.75.
            attributes.damageFactor *= Fix64.One + builder.bonus.ToFix64();
        }
    }
}
