/*
 * A coroutine that casts one spell on a list of tiles supplied by subclasses, timing each hit to
 * animation events. The main animation's action event applies all targets at once, and an optional
 * per-target animation can start on its own trigger event. Each per-target animation can also
 * apply its own target when its action event fires. TryApplyIndex keeps hits in list order
 * whatever order the events arrive in. Targets still unapplied when the animations end are applied
 * afterwards, and FinishAction runs last.
 */
using System.Collections;
using System.Collections.Generic;
using BravelandOnline.Core;
using LitJson;
using UnityEngine;
using RalteNex;


namespace BravelandOnline {
    public abstract class CompositeMultiTargetedSpell : CompositeTargetedSpell {
        /// <summary>
        /// Event name in the main animation that starts one copy of perTargetAnimation on each
        /// target tile.
        /// </summary>
        public string perTargetAnimationTrigger;

        public AnimationBase perTargetAnimation;

        /// <summary>
        /// Kept between casts and cleared each time, so one list is reused.
        /// </summary>
        private List<FieldTile> _targets;

        /// <summary>
        /// Holds the tile passed to Logic for subclasses to read.
        /// </summary>
        protected FieldTile _appliedTarget;

        /// <summary>
        /// Fills the list with target tiles. Every tile must hold a creature, since the logging
        /// below reads each tile's creature.
        /// </summary>
        protected abstract void GetTargets(List<FieldTile> list);

        public override IEnumerator Logic(FieldTile target) {
            StartAction(target);
            this._appliedTarget = target;
            if (this._targets == null) {
                this._targets = new List<FieldTile>();
            } else {
                this._targets.Clear();
            }

            this.GetTargets(this._targets);
            if (SingletonBehaviour<BattleScene>.current.log != null) {
                JObject data = new JObject();
                data.Add("t", "spellGetTargets");
                JArray targets = new JArray(this._targets.Count);
                for (int i = 0; i < this._targets.Count; i++) {
                    targets.Add(this._targets[i].creature.creature.metadata.className);
                }
                data["targets"] = targets;
                SingletonBehaviour<BattleScene>.current.log.Log(data);
            }

            // One entry per target holds its tile, its animation sequence and instance, and its
            // apply flags. Entries are structs, so they are always changed through the array
            // index.
            SubTarget[] targets1 = new SubTarget[this._targets.Count];
            int targetsCount = this._targets.Count;
            for (int i = 0; i < targetsCount; i++) {
                targets1[i].tile = this._targets[i];
            }

            // applyHit marks that the main action event was handled and perTileStarted that
            // per-target animations began. mainFinished marks the end of the main sequence, and
            // destroyPerTarget means the animation instances are destroyed when they end.
            bool perTileStarted = false;
            bool applyHit = false;
            bool mainFinished = false;
            bool destroyPerTarget = false;
            this.PreAnimate(target);
            if (this.startActionAnimation != null) {
                this.animationSequence.Play(this.startActionAnimation, this.owner, this.targetTile);
                while (true) {
                    if (!mainFinished) {
                        // Main events are scanned only until both the hit and the per-target start
                        // have happened.
                        if (!applyHit || !perTileStarted) {
                            if (this.animationSequence.ScanEvents()) {
                                // Current events are walked newest first, and the walk stops early
                                // once both events have been handled.
                                int i = this.animationSequence.currentEvents.Count - 1;
                                while (i >= 0) {
                                    // The main hit requests every unapplied target. Since index 0
                                    // is requested first, the whole list is applied in order in
                                    // this one pass.
                                    if (!applyHit && (this.animationSequence.currentEvents[i] == this.actionAnimationEvent)) {
                                        for (int j = 0; j < targetsCount; j++) {
                                            if (!targets1[j].applied) {
                                                this.TryApplyIndex(targets1, j);
                                                if (SingletonBehaviour<BattleScene>.current.log != null) {
                                                    JObject data = new JObject();
                                                    data.Add("t", "spellRandomIndex");
                                                    data["idx"] = j;
                                                    SingletonBehaviour<BattleScene>.current.log.Log(data);
                                                }
                                            }
                                        }
                                        applyHit = true;
                                        if (perTileStarted) {
                                            break;
                                        }
                                    }
                                    if (!perTileStarted && (this.perTargetAnimation != null) && (this.animationSequence.currentEvents[i] == this.perTargetAnimationTrigger)) {
                                        // If the source animation object is not active in the
                                        // scene, its per-target instances are destroyed when they
                                        // finish.
                                        if (!this.perTargetAnimation.gameObject.activeInHierarchy) {
                                            destroyPerTarget = true;
                                        }

                                        for (int j = 0; j < targetsCount; j++) {
                                            AnimationSequence aniSeq = AnimationSequence.Acquire();
                                            AnimationBase instance = AnimationBase.GetAnimation(this.perTargetAnimation);
                                            targets1[j].animation = instance;
                                            targets1[j].sequence = aniSeq;
                                            {
                                                // Each per-target sequence waits, one frame at a
                                                // time, until textures and sounds have finished
                                                // loading before it plays.
                                                while (PPTextureManager.current.isLoading || PPSoundManager.current.isLoading) {
                                                    yield return null;
                                                }
                                            }

                                            aniSeq.Play(instance, this.owner, targets1[j].tile);
                                        }
                                        perTileStarted = true;
                                        if (applyHit) {
                                            break;
                                        }
                                    }
                                    i--;
                                }
                            }
                        }
                    }
                    // Stays true only when every per-target sequence has finished or none was
                    // started, so the loop can end only after all of them are done.
                    bool perTileDone = true;
                    if (perTileStarted) {
                        for (int j = 0; j < targetsCount; j++) {
                            if (targets1[j].sequence == null) {
                                continue;
                            }
                            // A per-target action event applies only its own target, and only if
                            // the main hit has not already done so.
                            if (!targets1[j].applied && targets1[j].sequence.ScanEvents()) {
                                for (int i = targets1[j].sequence.currentEvents.Count - 1; i >= 0; i--) {
                                    if (targets1[j].sequence.currentEvents[i] == this.actionAnimationEvent) {
                                        this.TryApplyIndex(targets1, j);
                                        if (SingletonBehaviour<BattleScene>.current.log != null) {
                                            JObject data = new JObject();
                                            data.Add("t", "spellRandomIndex2");
                                            data["idx"] = j;
                                            SingletonBehaviour<BattleScene>.current.log.Log(data);
                                        }
                                    }
                                }
                            }
                            // Finished sequences are released and cleared, so later frames skip
                            // them through the null check above.
                            if (targets1[j].sequence.CheckFinished()) {
                                targets1[j].sequence.Release();
                                targets1[j].sequence = null;
                                if (destroyPerTarget && (targets1[j].animation != null)) {
                                    Destroy(targets1[j].animation.gameObject);
                                }
                                targets1[j].animation = null;
                            } else {
                                perTileDone = false;
                            }
                        }
                    }
                    // The loop ends only when the main sequence and every per-target sequence have
                    // finished. Until then it yields one frame per pass.
                    if (this.animationSequence.CheckFinished()) {
                        mainFinished = true;
                        if (perTileDone) {
                            break;
                        }
                    }
                    yield return null;
                }
            }

            // Targets never reached by an event, for example because there was no start animation,
            // are applied here. If any were, the coroutine waits for the main sequence before
            // finishing.
            bool wait = false;
            for (int j = 0; j < targetsCount; j++) {
                if (!targets1[j].applied) {
                    this.TryApplyIndex(targets1, j);
                    wait = true;
                }
            }
            if (wait) {
                while (!this.animationSequence.CheckFinished()) {
                    yield return null;
                }
            }

            this.FinishAction();
        }

        /// <summary>
        /// Marks the target as requested, then applies requested targets strictly in list order,
        /// each only after the one before it has been applied. For example, with three targets, a
        /// request for 2 alone applies nothing. A later request for 0 applies only 0, and a request
        /// for 1 then applies 1 and the waiting 2.
        /// </summary>
        private void TryApplyIndex(SubTarget[] targets, int index) {
            targets[index].needApply = true;
            if ((index == 0) && !targets[0].applied) {
                this.TryApply(targets[0].tile);
                targets[0].applied = true;
            }
            for (int i = 1; i < targets.Length; i++) {
                if (targets[i - 1].applied && targets[i].needApply && !targets[i].applied) {
                    this.TryApply(targets[i].tile);
                    targets[i].applied = true;
                }
            }
        }

        /// <summary>
        /// Per-target state. needApply means a hit was requested, and applied means TryApply has
        /// run for that tile.
        /// </summary>
        private struct SubTarget {
            public FieldTile tile;
            public AnimationSequence sequence;
            public AnimationBase animation;
            public bool applied;
            public bool needApply;
        }
    }
}
