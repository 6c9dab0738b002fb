/*
 * Builds a stacking bottle effect that speeds a creature up and doubles the damage of its attacks.
 * Each application adds a cumulative Cookie, and Effect.Affect raises speed by the number of
 * cookies held. When the stack deals damage or starts an action animation with its default action,
 * a melee action or a ranged action, the damage value is doubled and the builder's attack
 * animation is played on the stack's tile.
 */
using UnityEngine;
using PPTech;
using RalteNex;

public class GoblinBottleEffect : CreatureStackEffectBuilder {

    public const string Id = "GoblinBottle";

    // Fields ------------------------------------------------------------------
    public AnimationBase attackAnimation;
    public bool activateBeforeTurn;

    // CreatureStackEffectBuilder ----------------------------------------------
    public override CreatureStackEffectCookie CreateEffectCookie() {
        return new Cookie() { data = this, indication = CreatureStackEffectIndication.Both };
    }

    public override CreatureStackEffect CreateEffect() {
        return new Effect(this);
    }

    // Effect ------------------------------------------------------------------
    public class Effect : CreatureStackEffect<GoblinBottleEffect, Cookie> {

        public Effect(GoblinBottleEffect builder) : base(builder) {
            activateBeforeTurn = builder.activateBeforeTurn;
        }

        // CreatureEffect ----------------------------------------------------------
        public override string id {
            get {
                return builder.className.IfEmpty("AttackBonus");
            }
        }

        public override CreatureStackEffectType type {
            get {
                return CreatureStackEffectType.Casted;
            }
        }

        public override CreatureStackEffectIndication GetIndication() {
            return CreatureStackEffectIndication.Positive;
        }

        // Methods -----------------------------------------------------------------
        public override void Affect(CreatureAttributes attributes) {
            // Speed grows by one per cookie, so three bottles give +3 speed.
            attributes.speed += cookies.Count;
        }

        public override void AffectDealtDamageValue(ActionBase action, CreatureStack target,
            bool critical, ActionDamageType type, ref int value) {

            // Only default, melee or ranged actions
            if (this.target.creature.defaultAction != action) {
                if (!(action is ActionMelee) &&
                    !(action is ActionRanged)) {

                    return;
                }
            }
            // Doubles once whatever the cookie count, e.g. 14 becomes 28.
            value *= 2;
        }

        // Animation
        public override void OnActionAnimationStart(ActionBase action, AnimationSequence animationSequence) {

            // Only default, melee or ranged actions
            if (target.creature.defaultAction != action) {
                if (!(action is ActionMelee) &&
                    !(action is ActionRanged)) {

                    return;
                }
            }

            // Gets an instance of the builder's animation and plays it on the owning stack at its
            // tile.
            var instanceAnimation = AnimationBase.GetAnimation(builder.attackAnimation);
            animationSequence.Play(instanceAnimation, target, target.tile);
        }
    }

    // Cookie ------------------------------------------------------------------
    public class Cookie : CumulativeCreatureStackEffectCookie {

        public GoblinBottleEffect data;

        public override string id {
            get {
                return data.className.IfEmpty(Id);
            }
        }
    }
}
