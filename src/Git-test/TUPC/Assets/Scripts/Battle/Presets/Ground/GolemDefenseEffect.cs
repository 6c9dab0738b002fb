/*
 * Builds a timed defense stance that scales a stack's physical and magical defense by a factor and
 * lowers its speed. Each application makes a Cookie counting down from the builder's turns. Adding
 * or removing a cookie marks the stack's attributes dirty, so Affect runs again against the
 * cookies then held. Affect combines every cookie: factors multiply and speed penalties add.
 */
using UnityEngine;
using PPTech;
using RalteNex;

public class GolemDefenseEffect : CreatureStackEffectBuilder {

    // Constants ---------------------------------------------------------------
    public const string Id = "GolemDefense";

    // Fields ------------------------------------------------------------------
    public float factor = 1f;
    public CreatureStackEffectIndication indication;
    public int speedPenalty = 1;
    public int turns = 1;
    public bool activateBeforeTurn;

    // CreatureStackEffectBuilder ----------------------------------------------
    public override CreatureStackEffectCookie CreateEffectCookie() {
        // turnsLeft starts at the builder's turns, and the indication is copied from the builder's
        // field rather than fixed.
        return new Cookie() { data = this, turnsLeft = turns, indication = indication };
    }

    public override CreatureStackEffect CreateEffect() {
        return new Effect(this);
    }

    // Effect ------------------------------------------------------------------
    public class Effect : CreatureStackEffect<GolemDefenseEffect, Cookie> {

        public Effect(GolemDefenseEffect builder) : base(builder) {
            activateBeforeTurn = builder.activateBeforeTurn;
        }

        // CreatureEffect ----------------------------------------------------------
        public override string id {
            get {
                return builder.className.IfEmpty("Defense");
            }
        }

        public override CreatureStackEffectType type {
            get {
                return CreatureStackEffectType.Casted;
            }
        }

        // Methods -----------------------------------------------------------------
        public override void Activate() { }
        public override void Deactivate() { }

        public override void Affect(CreatureAttributes attributes) {
            float factor = 1f;
            int speedPenalty = 0;
            foreach (Cookie cookie in cookies) {
                // Factors multiply across cookies: two cookies of 1.5 give 2.25, and defense 10
                // becomes Floor(22.5) = 22.
                factor *= cookie.data.factor;
                speedPenalty += cookie.data.speedPenalty;
            }
            // Computed in Fix64 fixed-point and floored, so fractions are always dropped.
            attributes.magicalDefense = (int)FixMath.NET.Fix64.Floor(((FixMath.NET.Fix64)attributes.magicalDefense) *
                Utilities.ToFix64(factor));
            attributes.physicalDefense = (int)FixMath.NET.Fix64.Floor(((FixMath.NET.Fix64)attributes.physicalDefense) *
                Utilities.ToFix64(factor));
            // Speed already at 1 or below is left alone; otherwise it drops by the summed penalty
            // but not below 1, so speed 3 with a penalty of 5 ends at 1.
            if (attributes.speed > 1) {
                attributes.speed = Mathf.Max(1, attributes.speed - speedPenalty);
            }
        }
    }

    // Cookie ------------------------------------------------------------------
    public class Cookie : CreatureStackEffectCookie {

        public GolemDefenseEffect data;
        public int turnsLeft;

        public override string id {
            get {
                return data.className.IfEmpty(Id);
            }
        }

        public override void OnAdded() {
            // Marking attributes dirty on add and remove makes the stack recompute them, so the
            // combined factor includes or drops this cookie.
            effect.target.SetAttributesDirty();
        }

        public override void OnRemoved() {
            effect.target.SetAttributesDirty();
        }

        public override void OnNewTurn() {
            // With turns 1, the first new turn brings turnsLeft to 0 and IsOver reports true.
            --turnsLeft;
        }

        public override bool IsOver() {
            return turnsLeft <= 0;
        }
    }
}
