/*
 * Gives a creature a lifetime in turns: each start of a new turn spends one, and once none remain
 * the stack takes raw damage equal to its total hit points.
 */
using UnityEngine;

public class TtlFeature : CreatureFeature {

    public int turns = 2;
    public GameObject customIndicator;

    public override CreatureStackEffect CreateEffect() {
        return new Effect() { turns = turns, customIndicator = customIndicator };
    }

    // Effect ------------------------------------------------------------------
    private class Effect : CreatureFeatureEffect {

        // Fields ------------------------------------------------------------------
        public int turns;
        public GameObject customIndicator;

        // CreatureFeatureEffect ---------------------------------------------------
        public override System.Collections.IEnumerator OnBeforeNewTurn(
            AnimationSequence animationSequence) {

            // With turns 2, the first two calls count down to 0 and the third deals the damage;
            // the counter then stays at 0, so each later call deals it again.
            if (turns > 0) {
                --turns;
            }
            else {
                target.TakeRawDamage(null, null, target.totalHitPoints, true, true,
                    animationSequence, customIndicator);
            }

            return null;
        }
    }
}
