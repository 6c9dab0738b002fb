/*
 * Summons a new creature stack near its owner, sizes it from the owner's numbers or from fixed
 * settings, and fades it in as its own animation. Apply works out the count and searches outward
 * from the target tile for a free tile. It then creates the stack fully transparent and hands
 * itself to the animation sequence. The sequence's call of IAnimation.Play starts the
 * AnimateOpacity coroutine, and isFinished reports when that coroutine is done. The summon sound
 * is requested in Awake and released in OnDestroy, so it lives exactly as long as the component.
 */
using System.Collections;
using UnityEngine;
using RalteNex;

public class ActionSpawn : LegacyCreatureAction, IAnimation
{
    public bool markSummoned = true;

    /// <summary>
    /// GetCount tries these in a fixed order: percent of the owner's start count, percent of the
    /// owner's leadership, a flat leadership budget, then a flat count.
    /// </summary>
    public int    spawnCountPercent;
    public int    spawnLeadershipPercent;
    public int    spawnLeadership;
    public int    spawnCount;
    public Creature creature;
    [CreatureAnimation("creature")]
    public string summonAnimation;
    [PPSoundAlias]
    public string summonSound;

    /// <summary>
    /// Set false when a stack is created and true once the fade reaches full opacity; read through
    /// IAnimation.isFinished.
    /// </summary>
    bool          _finishedAnimating;
    IPPOpaque     _opaque;
    CreatureStack _stack;
    PPSound       _summonSound;

    public ActionSpawn()
    {
    }

    public override bool IsAvailable()
    {
        // Available only while GetCount yields at least one creature, so percentages that round
        // down to zero disable it unless a flat fallback is set.
        return base.IsAvailable() && this.GetCount() > 0;
    }

    protected override void Apply(FieldTile target)
    {
        var count = this.GetCount();
        if (count <= 0)
            return;

        // Breadth-first search from the target tile for the nearest tile the creature fits on; the
        // pooled utility map holds the visited marks and the queue, and it must be released
        // afterwards.
        FieldTile tile = this.targetTile;
        if (!tile.IsFreeForCreature(this.creature))
        {
            UtilityMap map = BattleScene.current.AcquireUtilityMap();
            map.map[tile.tileX, tile.tileY].marked = true;
            map.queue.Enqueue(tile.index);
            FieldTile[,] tiles = BattleScene.current.field.tiles;
            // The loop ends when the queue empties or tile has changed, and the break leaves the
            // neighbour scan at the first free tile, so the first free tile in breadth order wins.
            while (map.queue.Count > 0 && tile == this.targetTile)
            {
                RalteNex.IntVector2 i = map.queue.Dequeue();
                FieldTile tile2 = tiles[i.x, i.y];
                foreach (FieldTile tile3 in tile2)
                    if (!map.map[tile3.tileX, tile3.tileY].marked)
                    {
                        map.map[tile3.tileX, tile3.tileY].marked = true;
                        if (tile3.IsFreeForCreature(this.creature))
                        {
                            tile = tile3;
                            break;
                        }
                        map.queue.Enqueue(tile3.index);
                    }
            }

            BattleScene.current.ReleaseUtilityMap(map);
        }

        // When no free tile was reachable, the action does nothing.
        if (!tile.IsFreeForCreature(this.creature))
            return;

        this._stack = BattleScene.current.InstantiateCreature(
            this.creature, this.player, tile, count);
        this._stack.isSummoned = this.markSummoned;
        // The new stack faces the same way as the owner.
        this._stack.creature.Look(this.owner.creature.isLookingLeft);
        this._opaque         = this._stack.creature.opaque;
        // Starts fully transparent; AnimateOpacity raises the opacity to 1.
        this._opaque.opacity = 0f;
        this._finishedAnimating = false;

        // Plays this component itself as the animation; the fade starts when the sequence calls
        // IAnimation.Play.
        this.animationSequence.Play(this);
    }

    void Awake()
    {
        this._summonSound =
            GlobalSingleton<PPSoundManager>.current.RequestSound(this.summonSound);
    }

    void OnDestroy()
    {
        GlobalSingleton<PPSoundManager>.current.ReleaseSound(this._summonSound);
        this._summonSound = null;
    }

    /// <summary>
    /// The first setting that gives a positive count wins. Example: owner leadership 40, owner
    /// count 10, spawnLeadershipPercent 50 and summoned leadership 100 give 40*10*50/(100*100) = 2.
    /// Integer division truncates, so small results become 0 and fall through to spawnLeadership,
    /// then to spawnCount.
    /// </summary>
    int GetCount()
    {
        int count = 0;
        if (this.owner != null)
        {
            // spawnCountPercent takes precedence; a start count of 30 at 25 percent gives 750/100
            // = 7.
            if (this.spawnCountPercent > 0)
                count = (this.owner.startCount * this.spawnCountPercent) / 100;
            else if (this.spawnLeadershipPercent > 0)
                count = (this.owner.creature.metadata.leadership * this.owner.count *
                         this.spawnLeadershipPercent) /
                        (this.creature.metadata.leadership * 100);
        }

        // A flat leadership budget divided by the summoned creature's leadership, for example
        // 250/100 = 2.
        if (count <= 0 && this.spawnLeadership > 0)
            count = this.spawnLeadership / this.creature.metadata.leadership;

        if (count <= 0 && this.spawnCount > 0)
            count = this.spawnCount;

        return count;
    }

    IEnumerator AnimateOpacity()
    {
        // Waits at least one frame, and until both the texture and sound managers finish loading,
        // so the animation and sound do not start on assets that are still loading.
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

        // _stack is cleared before the fade; from here the fade works only through _opaque.
        this._stack = null;

        // Opacity rises by 2 per second, so the fade from 0 takes about half a second.
        const float step = 2f;

        while (this._opaque.opacity < 1f)
        {
            yield return null;
            this._opaque.opacity += step * Time.deltaTime;
        }

        this._opaque            = null;
        this._finishedAnimating = true;
    }

    public override bool CanRetaliate()
    {
        return false;
    }

    public override bool CanProvokeRetaliation(CreatureStack retaliator)
    {
        return false;
    }

    public override int GetDistanceToAct(FieldTile tile, out FieldTile from)
    {
        // Acts from the owner's own tile at distance zero, so no movement comes before the action.
        from = this.owner != null ? this.owner.tile : null;
        return 0;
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
