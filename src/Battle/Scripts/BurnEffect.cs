/*
 * Builds a casted, negative, turn-limited effect that deals its configured damage at the start of
 * each of its target's turns. The effect makes one hit per cookie it holds, and each hit is scaled
 * by that cookie's count. The id comes from className, falling back to Burn.
 */
using System.Collections;
using FixMath.NET;
using RalteNex;

// Burns its target: before each of its turns it takes the damage (times the creatures that set it burning), for some turns.
public class BurnEffect : CreatureStackEffectBuilder
{
    public const string Id = "Burn";

    public ActionDamage damage;
    public int turns = 1;

    public override CreatureStackEffect CreateEffect()
    {
        return new Effect(this);
    }

    public override CreatureStackEffectCookie CreateEffectCookie()
    {
        return new TurnsEffectCookie(className.IfEmpty(Id), turns, CreatureStackEffectIndication.Negative);
    }

    class Effect : CreatureStackEffect<BurnEffect, TurnsEffectCookie>
    {
        public Effect(BurnEffect builder) : base(builder)
        {
            // Makes OnNewTurn run before the target acts on its turn.
            activateBeforeTurn = true;
        }

        public override string id
        {
            get { return builder.className.IfEmpty(Id); }
        }

        public override CreatureStackEffectType type
        {
            get { return CreatureStackEffectType.Casted; }
        }

        public override IEnumerator OnNewTurn(AnimationSequence animationSequence)
        {
            var damage = builder.damage;
            // Tags the damage as burning before any of it is dealt.
            damage.flags |= ActionDamageFlags.Burning;
            // Deals one hit per cookie, each scaled by that cookie's count. The loop stops as soon
            // as the target dies, so a dead stack takes no more hits.
            for (int i = 0; i < cookies.Count && !target.isDead; i++)
                target.TakeActionDamage(null, cookies[i].count, null, damage, Fix64.One, animationSequence);
            // The base turn handling runs after the burn damage.
            return base.OnNewTurn(animationSequence);
        }
    }
}
