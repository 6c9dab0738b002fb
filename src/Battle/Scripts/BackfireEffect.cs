/*
 * Builds a casted, positive, turn-limited effect. Each time its target takes damage, the effect
 * checks the hit and sends part of it back to whoever struck. The id comes from className, falling
 * back to Backfire.
 */
using RalteNex;
using UnityEngine;

// Who strikes its target in melee with physical damage takes a share of that damage back, for some turns.
public class BackfireEffect : CreatureStackEffectBuilder
{
    public const string Id = "Backfire";

    public float backfireFactor;
    public int turns = 1;

    public override CreatureStackEffect CreateEffect()
    {
        return new Effect(this);
    }

    public override CreatureStackEffectCookie CreateEffectCookie()
    {
        return new TurnsEffectCookie(className.IfEmpty(Id), turns, CreatureStackEffectIndication.Positive);
    }

    class Effect : CreatureStackEffect<BackfireEffect, TurnsEffectCookie>
    {
        public Effect(BackfireEffect builder) : base(builder)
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

        public override void OnDamageTaken(CreatureStack source, ActionBase action, int value, bool critical, AnimationSequence animationSequence)
        {
            // Reflects only when a living source hit with a touch attack whose damage on the
            // target's tile is physical. Hits with no source or no action are ignored.
            if (!source || source.isDead || !action || !action.isTouchAttack || action.GetDamageInput(target.tile).type != ActionDamageType.Physical)
                return;
            // Rounds the reflected share: 37 damage with factor 0.4 gives 14.8, which rounds to
            // 15. A share that rounds to 0 deals nothing.
            int backfire = Mathf.RoundToInt(value * builder.backfireFactor);
            if (backfire > 0)
                source.TakeRawDamage(target, null, backfire, true, true, animationSequence, null);
        }
    }
}
