/*
 * Summons a stack of the configured creature on the target tile, or on the nearest free tile found
 * by searching outward, and fades it in. Configure turns the level table into a leadership budget,
 * and Apply converts that budget into a creature count. Apply then kills the stack this applicator
 * made earlier if it is still alive, creates the new one at zero opacity, and queues itself on the
 * action's animation sequence. Play starts the fade; when the fade ends it sets isFinished and
 * runs the tile actions for the new stack.
 */
using System.Collections;
using RalteNex;
using UnityEngine;

public class SpellSpawnInfernalApplicator : SpellApplicatorBase, IAnimation {
    public Creature creature;
    public SpellLevelDamageValue[] levels;
    public bool summonSkipTurn;
    private int _leadership;
    protected CreatureStack _stack;
    public bool markSummoned = true;

    // utility
    private IPPOpaque _opaque;
    private bool _finishedAnimating;

    public override void Configure(int level, BattlePlayerBase player) {
        // Defaults to a budget of 100 when there is no level table; otherwise the budget is base
        // plus per-level value times the caster's level.
        _leadership = 100;
        if (levels != null && levels.Length > 0) {
            level = Mathf.Clamp(level, 0, levels.Length - 1);
            _leadership = levels[level].baseValue + levels[level].perLevelValue * player.level;
        }
    }

    public override void Apply(FieldTile t) {
        int count = GetCount();

        // uknow the reasign operator on function argument? feels wrong
        if (!t.IsFreeForCreature(creature)) {
            // Breadth-first search outward from the target over the shared utility map. Tiles are
            // marked when queued, so each is looked at once. The first free neighbour replaces t
            // and empties the queue, which ends the search.
            var map = BattleScene.current.AcquireUtilityMap();
            map.map[t.tileX, t.tileY].marked = true;
            map.queue.Enqueue(t.index);

            var tiles = BattleScene.current.field.tiles;
            while (map.queue.Count > 0) {
                var index = map.queue.Dequeue();
                var tile = tiles[index.x, index.y];

                foreach (var neighbourTile in tile) {
                    if (map.map[neighbourTile.tileX, neighbourTile.tileY].marked) {
                        continue;
                    }
                    map.map[neighbourTile.tileX, neighbourTile.tileY].marked = true;

                    if (neighbourTile.IsFreeForCreature(creature)) {
                        t = neighbourTile;
                        map.queue.Clear();
                        break;
                    }
                    map.queue.Enqueue(neighbourTile.index);
                }
            }
            // The borrowed map goes back to the scene whether or not a free tile turned up.
            BattleScene.current.ReleaseUtilityMap(map);
        }

        // If the search found nothing, t is still the occupied target and nothing is spawned.
        if (!t.IsFreeForCreature(creature)) {
            return;
        }

        var act = action;
        // _stack holds the previous summon from this applicator; a living one is killed so that a
        // new cast replaces it.
        var phantom = _stack;
        if (phantom && !phantom.isDead) {
            phantom.Die(act.animationSequence, action, null, action.player, ActionDamageFlags.None);
        }

        _stack = BattleScene.current.InstantiateCreature(creature, action.player, t, count, null, summonSkipTurn);
        _stack.isSummoned = markSummoned;
        _stack.creature.Look(action.player.lookLeft);
        _opaque = _stack.creature.opaque;
        // Starts invisible; AnimateOpacity raises the opacity to 1.
        _opaque.opacity = 0f;
        _finishedAnimating = false;
        OnSuccess(t);
        act.animationSequence.Play(this, null, null);
    }

    private int GetCount() {
        // Integer division of the budget by one creature's leadership, with a minimum of 1. A
        // budget of 250 with leadership 60 gives 4; a budget below 60 still gives 1.
        return Mathf.Max(_leadership / creature.metadata.leadership, 1);
    }

    protected virtual void OnSuccess(FieldTile target) { }

    #region animation
    private IEnumerator AnimateOpacity() {
        // Waits at least one frame, then keeps waiting while PPTextureManager reports that it is
        // loading.
        do {
            yield return null;
        } while (GlobalSingleton<PPTextureManager>.current.isLoading);

        var act = action;
        var s = _stack;

        // Opacity rises by 2 per second, so the fade takes about half a second; the last frame can
        // push it past 1.
        float step = 2f;
        while (_opaque.opacity < 1f) {
            yield return null;
            _opaque.opacity += step * Time.deltaTime;
        }

        _opaque = null;
        _finishedAnimating = true;

        BattleScene.current.AnimateTileActions(s, act.animationSequence);
    }

    #region IAnimation implementation
    /// <summary>
    /// The animation sequence polls this; it turns true only at the end of AnimateOpacity.
    /// </summary>
    bool IAnimation.isFinished {
        get { return _finishedAnimating; }
    }

    string IAnimation.currentEvent {
        get { return null; }
    }

    void IAnimation.SetAnimationSequence(AnimationSequence animationSequence) { }

    void IAnimation.SetOwner(CreatureStack owner) { }

    void IAnimation.SetTarget(FieldTile tile) { }

    void IAnimation.ReleaseAnimationSequence(AnimationSequence animationSequence) { }

    /// <summary>
    /// Starts the coroutine by name on this component, so renaming AnimateOpacity would break it.
    /// </summary>
    void IAnimation.Play() {
        StartCoroutine("AnimateOpacity");
    }

    /// <summary>
    /// Reference counting does nothing: Retain returns this object and Release is empty.
    /// </summary>
    IAnimation IAnimation.Retain() { return this; }
    IRefCountObject IRefCountObject.Retain() { return this; }
    void IRefCountObject.Release() { }

    void IAnimation.Stop() { }
    #endregion

    #endregion
}
