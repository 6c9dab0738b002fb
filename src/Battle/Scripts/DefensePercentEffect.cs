/*
 * Scales its target's physical and magical defence factors by integer percentages while a
 * turn-counted cookie lasts. The builder holds the two percentages and the turns, and the nested
 * effect turns them into factors when attributes are computed.
 */
using FixMath.NET;
using RalteNex;

// Its target's physical and magical defence count for more by a percentage (20: a fifth more) for some turns.
public class DefensePercentEffect : CreatureStackEffectBuilder
{
    public const string Id = "DefensePercent";

    public int physicalDefenseBuff;
    public int magicalDefenseBuff;
    public int turns = 1;

    public override CreatureStackEffect CreateEffect()
    {
        return new Effect(this);
    }

    public override CreatureStackEffectCookie CreateEffectCookie()
    {
        // The indication is Positive even for negative percentages.
        return new TurnsEffectCookie(className.IfEmpty(Id), turns, CreatureStackEffectIndication.Positive);
    }

    class Effect : CreatureStackEffect<DefensePercentEffect, TurnsEffectCookie>
    {
        public Effect(DefensePercentEffect builder) : base(builder)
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
            // Both operands are cast to Fix64 before dividing, so 20/100 gives 0.2 and not integer
            // 0. A value of 20 gives ×1.2, and -50 gives ×0.5.
            attributes.physicalDefenseFactor *= Fix64.One + (Fix64)builder.physicalDefenseBuff / (Fix64)100;
            attributes.magicalDefenseFactor *= Fix64.One + (Fix64)builder.magicalDefenseBuff / (Fix64)100;
        }
    }
}
