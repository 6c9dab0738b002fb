/*
 * Creates a semi-transparent phantom copy of the creature on the target tile, on a free
 * neighbouring tile, limited in count and lifetime. PreAnimate can pick the tile early and store
 * it in the animation sequence's extras. Apply reads the origin stack's creature type and sizes
 * the copy from the leadership budget, capped by the origin's count. It creates the copy with
 * creatureReady as its setup callback and sets its material and opacity controller. The applicator
 * then plays itself as an IAnimation that fades the phantom up to the creature's phantom opacity.
 */
using System.Collections;
using System.Collections.Generic;
using RalteNex;
using UnityEngine;

public class SpellSpawnPhantomApplicator : SpellApplicatorBase, IAnimation {
    public Creature creature;
    public SpellLevelDamageValue[] levels;

    /// <summary>
    /// when loading action from savegame, it ensures getting same tile
    /// </summary>
    public ActionExtraParameter saveTarget;

    public Material spriteMaterial;
    public float opacityCreature = 0.7f;
    public int turnsToLive = 2;
    public GameObject customIndicator;

    [PPSoundAlias]
    public string phantomDeathSound;

    protected CreatureStack _stack;
    private IPPOpaque _opaque;
    private bool _finishedAnimating;

    private int _leadership;
    /// <summary>
    /// Stack being copied; GetCount uses its count as the upper bound.
    /// </summary>
    private CreatureStack _originStack;
    /// <summary>
    /// Tile picked in PreAnimate when saveTarget is set; Apply uses it before drawing a fresh one.
    /// </summary>
    private FieldTile _tile;
    public bool markSummoned = true;

    public override void Configure(int level, BattlePlayerBase player) {
        _leadership = 100;
        if (levels != null && levels.Length > 0) {
            level = Mathf.Clamp(level, 0, levels.Length - 1);
            _leadership = levels[level].baseValue + levels[level].perLevelValue * player.level;
        }
    }

    public override void PreAnimate(FieldTile t) {
        base.PreAnimate(t);
        // With ActionExtraParameter.None no tile is picked here, and Apply draws one itself.
        if (saveTarget != ActionExtraParameter.None) {
            _tile = GetTarget(t);
            action.animationSequence.SetExtra(saveTarget, _tile);
        }
    }

    public override void Apply(FieldTile t) {
        var creatureOrigin = t.creature;

        // phantoms should not be summoned from other phantoms even though their count for `creature` is set to the same count as `creatureOrigin`
        if (!creatureOrigin || creatureOrigin.isDead || creatureOrigin.isSummoned) {
            return;
        }

        _originStack = creatureOrigin;
        // The creature type is looked up by the origin stack's name and written into the field, so
        // GetCount divides by that type's leadership.
        var c = CreatureMetadata.Find(creatureOrigin.name).creature;
        this.creature = c;
        int count = GetCount();
        // A saved tile wins; otherwise a random free neighbour is drawn, and if none is free
        // nothing is spawned.
        t = _tile ?? GetTarget(t);
        if (t == null) {
            return;
        }
        // creatureReady is handed to the scene to set up the new creature.
        _stack = BattleScene.current.InstantiateCreature(c, action.player, t, count, creatureReady, false);
        _stack.isPhantom = true;
        var creature = _stack.creature;

        // hit points bar would stick around after creature's death, bug when summoning on the same tile
        var opacityController = creature.gameObject.AddComponent<PPOpacityController>();
        creature.opacityController = opacityController;

        // would lead to invalid (semi-transparent) dying animation if not set
        creature.opaque.opacity = opacityCreature;
        // hit points bar would stick around after creature's death
        creature.SetOpacityController(opacityController);

        // set custom material to shader
        creature.SetMaterial(spriteMaterial);

        _stack.isSummoned = markSummoned;
        creature.Look(action.player.lookLeft);

        // _opaque points at the added controller and is reset to 0 so that AnimateOpacity can
        // raise it.
        _opaque = opacityController;
        _opaque.opacity = 0f;
        _finishedAnimating = false;
        OnSuccess(t);
        var act = action;
        act.animationSequence.Play(this, null, null);
    }

    private void creatureReady(Creature creature) {
        var phantom = creature.gameObject.AddComponent<TtlFeature>();
        // The TtlFeature gets turnsToLive minus one, so the default of 2 becomes 1.
        phantom.turns = turnsToLive - 1;
        phantom.customIndicator = customIndicator;
        creature.specialActions = null;
        var removeOnDeath = creature.gameObject.AddComponent<RemoveBodyOnCreatureDeath>();
        removeOnDeath.animate = true;

        // The death animation is replaced by a half-second fade of creature.opaque to zero; a
        // death sound is set only when one is configured.
        var opa = creature.gameObject.AddComponent<OpacityAnimation>();
        opa.targetOpacity = 0;
        opa.time = 0.5f;
        opa.opaque = (Component)creature.opaque;
        creature.SetCustomAnimation(creature.deathAnimation, opa);
        if (!string.IsNullOrEmpty(phantomDeathSound)) {
            creature.SetDeathSound(phantomDeathSound);
        }
    }

    private int GetCount() {
        // Budget divided by one creature's leadership, at least 1, then capped at the origin's
        // count. A budget of 300, leadership 50 and an origin count of 4 give the smaller of 6 and
        // 4, which is 4.
        int count = Mathf.Max(_leadership / creature.metadata.leadership, 1);

        // there shouldn't be more phantoms than original stacks
        if (count > _originStack.count) {
            count = _originStack.count;
        }

        return count;
    }

    /// <summary>
    /// if busy, try to get other spot around origin field 
    /// </summary>
    private FieldTile GetTarget(FieldTile t) {
        // Only a live, non-summoned origin yields tiles. Tiles are tested against the origin's
        // creature type, the same type Apply spawns.
        var orig = t.creature;
        if (!orig || orig.isDead || orig.isSummoned) {
            return null;
        }

        var c = CreatureMetadata.Find(orig.name).creature;

        var acceptableTiles = new List<FieldTile>(6);
        foreach (var neighboringTile in t) {
            if (!neighboringTile.IsFreeForCreature(c)) {
                continue;
            }

            acceptableTiles.Add(neighboringTile);
        }
        if (acceptableTiles.Count == 0) {
            return null;
        }

        // Draws one of the free neighbours with the battle's random source.
        return acceptableTiles[BattleScene.current.random.Range(0, acceptableTiles.Count)];
    }

    protected virtual void OnSuccess(FieldTile target) { }

    #region animation
    private IEnumerator AnimateOpacity() {
        do {
            yield return null;
        } while (GlobalSingleton<PPTextureManager>.current.isLoading);

        var act = action;
        var s = _stack;
        // _stack is cleared as the fade begins, so afterwards the applicator no longer holds the
        // phantom.
        _stack = null;

        // The step makes the climb take about 0.5 seconds whatever the target: an opacityPhantom
        // of 0.6 gives a step of 1.2 per second.
        float step = s.creature.opacityPhantom / 0.5f; // should take 500 ms
        while (_opaque.opacity < s.creature.opacityPhantom) {
            yield return null;
            _opaque.opacity += step * Time.deltaTime;
        }

        _opaque = null;
        _finishedAnimating = true;

        BattleScene.current.AnimateTileActions(s, act.animationSequence);
    }

    #region IAnimation implementation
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
    /// Starts AnimateOpacity by name on this component.
    /// </summary>
    void IAnimation.Play() {
        StartCoroutine("AnimateOpacity");
    }

    IAnimation IAnimation.Retain() { return this; }
    IRefCountObject IRefCountObject.Retain() { return this; }
    void IRefCountObject.Release() { }

    void IAnimation.Stop() { }
    #endregion

    #endregion
}
