/*
 * Adds flat amounts to its target's physical and magical defence while a turn-counted cookie
 * lasts. The builder holds the two buffs and the turns, and the nested effect adds them when the
 * stack's attributes are computed.
 */
using FixMath.NET;
using RalteNex;

// Raises its target's physical and magical defence for some turns.
public class DefenseEffect : CreatureStackEffectBuilder
{
    public const string Id = "Defense";

    public float physicalDefenseBuff;
    public float magicalDefenseBuff;
    public int turns = 1;

    public override CreatureStackEffect CreateEffect()
    {
        return new Effect(this);
    }

    public override CreatureStackEffectCookie CreateEffectCookie()
    {
        // The indication is Positive even when a buff is negative.
        return new TurnsEffectCookie(className.IfEmpty(Id), turns, CreatureStackEffectIndication.Positive);
    }

    class Effect : CreatureStackEffect<DefenseEffect, TurnsEffectCookie>
    {
        public Effect(DefenseEffect builder) : base(builder)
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
            // The addition is done in Fix64 and floored back to an int. For example, 10 + 2.5
            // gives 12, and 10 - 2.5 gives 7 because floor goes down.
            attributes.physicalDefense = (int)Fix64.Floor((Fix64)attributes.physicalDefense + builder.physicalDefenseBuff.ToFix64());
            attributes.magicalDefense = (int)Fix64.Floor((Fix64)attributes.magicalDefense + builder.magicalDefenseBuff.ToFix64());
        }
    }
}
