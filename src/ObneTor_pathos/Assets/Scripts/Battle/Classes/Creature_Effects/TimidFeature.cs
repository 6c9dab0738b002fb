/*
 * Gives a creature a chance to be frightened when hit from close by. The Effect's OnDamageTaken
 * checks that the attacker stands on a tile enumerated from the target's tile. It then rolls the
 * battle's random value against fearProbability and applies ActionMeleeFear; on success it sets
 * the feature's _scared flag and shows the fear indicator. The feature's OnNextCreatureTurn reads
 * the flag: if the next creature to act is this stack, it marks "defendOnce" in the stack's script
 * data. The flag is cleared on every turn change either way.
 */
using System;
using UnityEngine;
using RalteNex;

public class TimidFeature : CreatureFeature {

    // Fields ------------------------------------------------------------------
    public FieldTileIndicator fearIndicator;
    public float fearProbability = 0.5f;
    /// <summary>
    /// Shared between the feature and its Effect; lives only until the next creature turn.
    /// </summary>
    private bool _scared;

    // CreatureFeature ---------------------------------------------------------
    public override CreatureStackEffect CreateEffect() {
        return new Effect(this);
    }

    public override void OnNextCreatureTurn(CreatureStack creature) {
        if (_scared && creature == this.creature.stack) {
            creature.scriptData["defendOnce"] = Utilities.DummyValue;
        }
        _scared = false;
    }


    // Effect ------------------------------------------------------------------
    private class Effect : CreatureFeatureEffect<TimidFeature> {

        public Effect(TimidFeature data) : base (data) { }

        // Actions -----------------------------------------------------------------
        public override void OnDamageTaken(CreatureStack source, ActionBase action,
            int value, bool critical, AnimationSequence animationSequence) {

            // Both stacks must exist and be alive, otherwise no fear is rolled.
            if (!source || source.isDead || !target || target.isDead) {
                return;
            }

            // Only in melee action
            bool attacked = false;
            foreach (FieldTile tile in target.tile) {
                if (tile.creature == source) {
                    attacked = true;
                    break;
                }
            }
            if (!attacked) {
                return;
            }

            // Scared
            if (SingletonBehaviour<BattleScene>.current.random.value >= data.fearProbability) {
                return;
            }
            // If fear can't be applied, the flag and the indicator are both skipped.
            if (!ActionMeleeFear.ApplyFear(target, source)) {
                return;
            }
            data._scared = true;

            // Indicator
            FieldTileIndicator indicator = UnityEngine.Object.Instantiate(data.fearIndicator);
            // The indicator is placed at the creature's visual height on the target's tile.
            target.tile.AddIndicator(indicator, target.creature.visualHeight);
        }
    }

}
