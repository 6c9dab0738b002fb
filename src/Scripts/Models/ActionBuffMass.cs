/*
 * Runs a buff against several tiles at once. A subclass supplies the tiles through GetTargets, and
 * Logic drives the main cast animation, optional per-target animations and the moment each tile is
 * hit through Apply. Hits are always released in list order via TryApplyIndex, whether triggered
 * by the main animation event, a per-target event, or the fallback after the animations end. The
 * action never retaliates or provokes retaliation, and it acts from its owner's tile.
 */
using FixMath.NET;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using RalteNex;

public abstract class ActionBuffMass : LegacyCreatureAction
{
    /// <summary>
    /// Per-tile state. sequence and animation exist only while a per-target animation plays;
    /// needApply records that a hit is due, and applied records that it has been delivered.
    /// </summary>
    private struct SubTarget
    {
        public FieldTile tile;
        public AnimationSequence sequence;
        public AnimationBase animation;
        public bool applied;
        public bool needApply;
    }

    public ActionDamage damage;
    public ActionEffect[] effects;
    public string perTargetAnimationTrigger;
    public AnimationBase perTargetAnimation;
    /// <summary>
    /// Reused between runs and cleared each time, so GetTargets always receives an empty list.
    /// </summary>
    private List<FieldTile> _targets;

    protected abstract void GetTargets(List<FieldTile> list);

    public override IEnumerator Logic(FieldTile target)
    {
        StartAction(target);

        if (_targets == null)
        {
            _targets = new List<FieldTile>();
        }
        else
        {
            _targets.Clear();
        }

        GetTargets(_targets);

        // Copies the list into structs so each tile carries its own animation and hit flags.
        SubTarget[] targets = new SubTarget[_targets.Count];
        int targetsCount = _targets.Count;

        for (int i = 0; i < targetsCount; ++i)
        {
            targets[i].tile = _targets[i];
        }

        bool perTileStarted = false;
        bool applyHit = false;
        bool mainFinished = false;
        bool destroyPerTarget = false;

        PreAnimate(target);

        if (startActionAnimation != null)
        {
            animationSequence.Play(startActionAnimation, owner, targetTile);

            for (;;)
            {
                // Main events are scanned only until both the hit event and the per-target trigger
                // have been handled, or until the main sequence has finished.
                if (!mainFinished && (!applyHit || !perTileStarted))
                {
                    if (animationSequence.ScanEvents())
                    {
                        // Events are walked from last to first. The breaks stop the walk once both
                        // the hit and the per-target trigger have been seen.
                        for (int i = animationSequence.currentEvents.Count - 1; i >= 0; --i)
                        {
                            if (!applyHit && animationSequence.currentEvents[i] == actionAnimationEvent)
                            {
                                // The main hit event releases every tile at once, still in order
                                // through TryApplyIndex.
                                for (int c = 0; c < targetsCount; ++c)
                                {
                                    if (!targets[c].applied)
                                    {
                                        TryApplyIndex(targets, c);
                                    }
                                }

                                applyHit = true;

                                if (perTileStarted)
                                {
                                    break;
                                }
                            }

                            if (!perTileStarted && perTargetAnimation != null && animationSequence.currentEvents[i] == perTargetAnimationTrigger)
                            {
                                // When the prototype is inactive in the hierarchy, the instances
                                // made from it are destroyed once their sequences finish.
                                if (!perTargetAnimation.gameObject.activeInHierarchy)
                                {
                                    destroyPerTarget = true;
                                }

                                for (int j = 0; j < targetsCount; ++j)
                                {
                                    AnimationSequence aniSeq = AnimationSequence.Acquire();

                                    targets[j].animation = AnimationBase.GetAnimation(perTargetAnimation);
                                    targets[j].animation.transform.parent = this.transform;
                                    targets[j].sequence = aniSeq;

                                    // Each per-target animation waits until the texture and sound
                                    // managers stop loading before it starts.
                                    while (GlobalSingleton<PPTextureManager>.current.isLoading || GlobalSingleton<PPSoundManager>.current.isLoading)
                                    {
                                        yield return null;
                                    }

                                    aniSeq.Play(targets[j].animation, owner, targets[j].tile);
                                }

                                perTileStarted = true;

                                if (applyHit)
                                {
                                    break;
                                }
                            }
                        }
                    }
                }

                bool perTileDone = true;

                // A running per-target sequence can release its own tile on the hit event.
                // TryApplyIndex holds that hit back until every earlier tile has been hit.
                if (perTileStarted)
                {
                    for (int c = 0; c < targetsCount; ++c)
                    {
                        if (targets[c].sequence == null)
                        {
                            continue;
                        }

                        if (!targets[c].applied && targets[c].sequence.ScanEvents())
                        {
                            for (int i = targets[c].sequence.currentEvents.Count - 1; i >= 0; --i)
                            {
                                if (targets[c].sequence.currentEvents[i] == actionAnimationEvent)
                                {
                                    TryApplyIndex(targets, c);
                                }
                            }
                        }

                        // A finished per-target sequence is released and cleared so later frames
                        // skip it. Any unfinished one keeps perTileDone false.
                        if (targets[c].sequence.CheckFinished())
                        {
                            targets[c].sequence.Release();
                            targets[c].sequence = null;

                            if (destroyPerTarget && targets[c].animation != null)
                            {
                                Destroy(targets[c].animation.gameObject);
                            }

                            targets[c].animation = null;
                        }
                        else
                        {
                            perTileDone = false;
                        }
                    }
                }

                // The loop ends only when the main sequence and every per-target sequence have
                // finished. If the main sequence finishes first, that only stops further event
                // scanning.
                if (animationSequence.CheckFinished())
                {
                    mainFinished = true;

                    if (perTileDone)
                    {
                        break;
                    }
                }

                yield return null;
            }
        }

        // Any tile not yet hit is hit now. That includes every tile when there is no start
        // animation or the hit event never fired. The main sequence, which those hits receive, is
        // then awaited until finished.
        bool wait = false;

        for (int i = 0; i < targetsCount; ++i)
        {
            if (!targets[i].applied)
            {
                TryApplyIndex(targets, i);

                wait = true;
            }
        }

        if (wait)
        {
            while (!animationSequence.CheckFinished())
            {
                yield return null;
            }
        }

        FinishAction();
    }

    /// <summary>
    /// Marks the tile as due, then releases hits in order: tile 0 immediately, and each later tile
    /// only once the tile before it has been hit. For example, if tile 2's event arrives first it
    /// only waits; when tiles 0 and 1 are released later, the same cascade also hits tile 2.
    /// </summary>
    private void TryApplyIndex(SubTarget[] targets, int index)
    {
        targets[index].needApply = true;

        if (index == 0 && !targets[0].applied)
        {
            TryApply(targets[0].tile);

            targets[0].applied = true;
        }

        for (int i = 1; i < targets.Length; ++i)
        {
            if (targets[i - 1].applied && targets[i].needApply && !targets[i].applied)
            {
                TryApply(targets[i].tile);

                targets[i].applied = true;
            }
        }
    }

    protected override void Apply(FieldTile target)
    {
        // Tiles without a creature are skipped. Damage runs only for a positive maximum, then
        // every effect runs, scaled by the owner's count or by 1.
        if (target == null || target.creature == null)
        {
            return;
        }

        if (damage.maxValue > 0)
        {
            target.creature.TakeActionDamage(owner, this, damage, Fix64.One, animationSequence);
        }

        if (effects != null && effects.Length > 0)
        {
            foreach (ActionEffect effect in effects)
            {
                effect.Apply(player, target.creature, owner != null ? owner.count : 1, animationSequence);
            }
        }
    }

    public override Fix64 GetAverageDamage(CreatureStack enemy)
    {
        // Estimates the mean hit as the midpoint of min and max damage, scaled by the expected
        // critical multiplier. For example, 10 to 20 gives 15; with criticalPercent 20 and
        // CriticalFactor 2 the factor is 1 + 0.2 × 1 = 1.2, giving 18.
        DamageData data = CreatureStack.CalculateDamageData(enemy, owner, this, damage, Fix64.One);

        Fix64 building = (data.minValue + data.maxValue) / (Fix64)2;
        return (Fix64.One + ((Fix64)damage.criticalPercent / (Fix64)100) * (Global.CriticalFactor - Fix64.One)) * building;
    }

    public override DamageInput GetDamageInput(FieldTile target)
    {
        return damage.CreateDamageInput(Fix64.One);
    }

    public override int GetDistanceToAct(FieldTile tile, out FieldTile from)
    {
        // No movement is needed: the distance is 0 from the owner's tile, or from null with no
        // owner.
        from = owner != null ? owner.tile : null;

        return 0;
    }

    public override bool CanRetaliate()
    {
        return false;
    }

    public override bool CanProvokeRetaliation(CreatureStack retaliator)
    {
        return false;
    }
}
