/*
 * Shared spawn flow for targeted summon actions; each subclass supplies the creature, the count
 * and a follow-up step in OnSuccess. Apply finds the nearest free tile and kills any stack this
 * action spawned earlier that is still alive. It then creates the new stack for the chosen side
 * with zero opacity, calls OnSuccess and plays itself as the animation. AnimateOpacity then waits
 * for assets to load, plays the animation and sound, fades the stack in and runs the tile actions
 * for it.
 */
using System.Collections;
using UnityEngine;
using RalteNex;

public abstract class ActionTargetedSpawnBase : TargetedCreatureAction, IAnimation
{
    public bool markSummoned = true;
    [CreatureAnimation("creature")]
    public string summonAnimation;
    [PPSoundAlias]
    public string summonSound;
    /// <summary>
    /// Neutral sends the spawn to the battle's neutral player, or to the acting player when there
    /// is none.
    /// </summary>
    public PlayerSide side;
    public bool summonSkipTurn;

    protected bool          _finishedAnimating;
    protected IPPOpaque     _opaque;
    /// <summary>
    /// The last stack this action spawned; the next spawn kills it if it is still alive, and
    /// subclass OnSuccess reads it.
    /// </summary>
    protected CreatureStack _stack;
    PPSound       _summonSound;

    protected abstract void OnSuccess(FieldTile target);
    protected abstract int GetCount(FieldTile target);
    protected abstract Creature GetCreature(FieldTile target);

    protected ActionTargetedSpawnBase()
    {
    }

    protected override void Apply(FieldTile target)
    {
        // A count of zero or less means nothing spawns.
        var count = this.GetCount(target);
        if (count <= 0)
            return;

        FieldTile tile = this.targetTile;
        var m = this.GetCreature(target);
        // Breadth-first search for the nearest free tile around the target; the visited marks and
        // the queue come from a pooled utility map that must be released.
        if (!tile.IsFreeForCreature(m))
        {
            UtilityMap map = BattleScene.current.AcquireUtilityMap();
            map.map[tile.tileX, tile.tileY].marked = true;
            map.queue.Enqueue(tile.index);
            FieldTile[,] tiles = BattleScene.current.field.tiles;
            while (map.queue.Count > 0 && tile == this.targetTile)
            {
                RalteNex.IntVector2 i = map.queue.Dequeue();
                FieldTile tile2 = tiles[i.x, i.y];
                foreach (FieldTile tile3 in tile2)
                    if (!map.map[tile3.tileX, tile3.tileY].marked)
                    {
                        // A free neighbour is taken at once, and the loop then ends because tile
                        // no longer equals targetTile; neighbours that are not free are marked and
                        // queued.
                        if (tile3.IsFreeForCreature(m))
                        {
                            tile = tile3;
                            break;
                        }
                        map.map[tile3.tileX, tile3.tileY].marked = true;
                        map.queue.Enqueue(tile3.index);
                    }
            }

            BattleScene.current.ReleaseUtilityMap(map);
        }

        if (!tile.IsFreeForCreature(m))
            return;

        // Keeps at most one living stack from this action: an earlier spawn that is still alive
        // dies before the new one appears.
        var prevStack = this._stack;
        if (prevStack && !prevStack.isDead)
            prevStack.Die(this.animationSequence, this, null, this.player, ActionDamageFlags.None);

        var actualPlayer = this.side == PlayerSide.Neutral ? BattleScene.current.neutralPlayer : this.player;

        if (!actualPlayer) actualPlayer = this.player;

        this._stack = BattleScene.current.InstantiateCreature(
            m, actualPlayer, tile, count, null, this.summonSkipTurn);
        this._stack.isSummoned = this.markSummoned;
        this._stack.creature.Look(this.owner.creature.isLookingLeft);
        this._opaque         = this._stack.creature.opaque;
        this._opaque.opacity = 0f;
        this._finishedAnimating = false;

        // Runs after the stack is set up, so subclasses can adjust its facing, its damage or the
        // corpse.
        this.OnSuccess(target);

        // The sequence's call of IAnimation.Play starts AnimateOpacity; isFinished stays false
        // until the fade ends.
        this.animationSequence.Play(this);
    }

    void Awake()
    {
        this._summonSound =  GlobalSingleton<PPSoundManager>.current.RequestSound( this.summonSound);
    }

    void OnDestroy()
    {
        GlobalSingleton<PPSoundManager>.current.ReleaseSound(this._summonSound);
        this._summonSound = null;
    }

    IEnumerator AnimateOpacity()
    {
        do
        {
            yield return null;
        } while (GlobalSingleton<PPTextureManager>.current.isLoading ||
                 GlobalSingleton<PPSoundManager>.current.isLoading);

        if (!string.IsNullOrEmpty(this.summonAnimation))
        {
            var action = this._stack.creature.SetAction(this.summonAnimation);
            if (action != null)
                this.animationSequence.Monitor(action);
        }

        GlobalSingleton<PPSoundManager>.current.PlaySound(this._summonSound);

        CreatureStack masterStack = _stack;

        // Opacity rises by 2 per second, so the fade takes about half a second.
        const float step = 2f;

        while (this._opaque.opacity < 1f)
        {
            yield return null;
            this._opaque.opacity += step * Time.deltaTime;
        }

        this._opaque            = null;
        this._finishedAnimating = true;

        // Runs the battle's tile actions for the new stack once it is fully visible.
        BattleScene.current.AnimateTileActions(masterStack, this.animationSequence);
    }

    public override bool CanRetaliate()
    {
        return false;
    }

    public override bool CanProvokeRetaliation(CreatureStack retaliator)
    {
        return false;
    }

    bool IAnimation.isFinished => this._finishedAnimating;

    string IAnimation.currentEvent => null;

    void IAnimation.SetAnimationSequence(AnimationSequence animationSequence)
    {
    }

    void IAnimation.SetOwner(CreatureStack owner)
    {
    }

    void IAnimation.SetTarget(FieldTile tile)
    {
    }

    void IAnimation.ReleaseAnimationSequence(AnimationSequence animationSequence)
    {
    }

    void IAnimation.Play()
    {
        this.StartCoroutine("AnimateOpacity");
    }

    /// <summary>
    /// Retain and Release keep no count and just hand back this component.
    /// </summary>
    IAnimation IAnimation.Retain() { return this; }
    RalteNex.IRefCountObject RalteNex.IRefCountObject.Retain() { return this; }
    void RalteNex.IRefCountObject.Release() { }

    void IAnimation.Stop()
    {
    }
}
