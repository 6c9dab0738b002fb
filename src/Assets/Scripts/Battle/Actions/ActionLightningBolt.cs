/*
 * Chain lightning: strikes the chosen target, then jumps up to damage.Length − 1 more times. Each
 * jump goes to a randomly picked ally of the last struck creature within radius, skipping tiles
 * already struck. Logic is a coroutine that plays the opening animation and one chain animation
 * per jump. Each hit is applied when the sequence raises actionAnimationEvent, or after the
 * animation ends or when it is missing. Apply takes damage entries in hit order through
 * _damageIndex, which Logic resets to 0 once the action finishes.
 */
using System.Collections;
using System.Collections.Generic;
using FixMath.NET;
using RalteNex;

public class ActionLightningBolt : LegacyCreatureAction
{
    public ActionDamage[] damage;
    public AnimationBase chainLightningPrototype;
    public bool stopOnKill;
    private int _damageIndex;
    public int radius = 2;

    /// <summary>
    /// Total hits including the first, one per damage entry; an empty array falls back to the base
    /// damage display and input.
    /// </summary>
    private int bounces
    {
        get { return damage.Length; }
    }

    public override ActionDamage GetDamageDisplayInfo()
    {
        if (bounces <= 0 || damage[0].maxValue <= 0)
        {
            return base.GetDamageDisplayInfo();
        }
        return damage[0];
    }

    public override DamageInput GetDamageInput(FieldTile target)
    {
        return bounces > 0 ? damage[0].CreateDamageInput(Fix64.One) : base.GetDamageInput(target);
    }

    private FieldTile GetNextTarget(FieldTile target, List<SubTarget> prohibitedTiles, CreatureStack targetCreature)
    {
        BattleScene scene = SingletonBehaviour<BattleScene>.current;
        Field field = scene.field;
        List<FieldTile> candidates = new List<FieldTile>();
        for (int x = 0; x < field.tilesWidth; x++)
        {
            for (int y = 0; y < field.tilesHeight; y++)
            {
                FieldTile tile = field.tiles[x, y];
                bool allowed = true;
                for (int i = 0; i < prohibitedTiles.Count; i++)
                {
                    if (prohibitedTiles[i].tile == tile)
                    {
                        allowed = false;
                        break;
                    }
                }
                if (!allowed)
                {
                    continue;
                }
                if (tile != null && tile.creature != null)
                {
                    // The side check uses the live occupant of the previous tile when stopOnKill
                    // is set. Otherwise it uses the creature remembered before that hit, which
                    // does not depend on the tile's current occupant. Distance is scene path
                    // distance with no creature passed.
                    if (scene.IsAlly(tile.creature, null, stopOnKill ? target.creature : targetCreature, null) && scene.GetDistance(target.index, tile.index, (CreatureStack)null) <= radius)
                    {
                        candidates.Add(tile);
                    }
                }
            }
        }
        // No candidate ends the chain early, leaving later damage entries unused for this cast.
        if (candidates.Count == 0)
        {
            return null;
        }
        // One candidate is picked with the scene's random source, so the choice follows that
        // shared generator's sequence.
        int index = scene.random.Range(0, candidates.Count);
        return candidates[index];
    }

    public override IEnumerator Logic(FieldTile target)
    {
        // ProcessTarget may replace target by reference, so everything below uses the adjusted
        // tile.
        ProcessTarget(ref target);
        StartAction(target);
        SubTarget startTarget = new SubTarget { tile = target, applied = false };
        CreatureStack targetCreature = target.creature;
        PreAnimate(target);
        if (startActionAnimation != null)
        {
            animationSequence.Play(startActionAnimation, owner, targetTile);
            while (true)
            {
                // Events are scanned only until the hit lands; the loop then exits while the rest
                // of the animation keeps playing, and it is awaited at the end.
                if (!startTarget.applied && animationSequence.ScanEvents())
                {
                    for (int i = animationSequence.currentEvents.Count - 1; i >= 0; i--)
                    {
                        if (animationSequence.currentEvents[i] == actionAnimationEvent)
                        {
                            TryApply(target);
                            startTarget.applied = true;
                            break;
                        }
                    }
                }
                if (animationSequence.CheckFinished() || startTarget.applied)
                {
                    break;
                }
                yield return null;
            }
        }
        // Covers a missing opening animation and an animation that finished without raising the
        // hit event.
        if (!startTarget.applied)
        {
            TryApply(target);
        }
        // SubTarget is a struct, so startTarget is added only after its applied flag is final. The
        // list doubles as the set of tiles excluded from later jumps.
        List<SubTarget> targets = new List<SubTarget>();
        targets.Add(startTarget);
        FieldTile previousTile = target;
        // Counting starts at 1 because the first hit is already done. For example, 3 damage
        // entries allow jumps at bounce 1 and 2, for 3 hits in total.
        int bounce = 1;
        while (bounce < bounces)
        {
            yield return null;
            FieldTile currentTile = GetNextTarget(previousTile, targets, targetCreature);
            SubTarget currentTarget = new SubTarget { tile = currentTile, applied = false };
            CreatureStack previousCreature = targetCreature;
            targetCreature = currentTile == null ? null : currentTile.creature;
            if (currentTile == null)
            {
                break;
            }
            AnimationBase animation = AnimationBase.GetAnimation(chainLightningPrototype);
            if (animation != null)
            {
                // The chain animation runs from the previously struck creature to the new tile,
                // using the same creature choice as the side check.
                animationSequence.Play(animation, stopOnKill ? previousTile.creature : previousCreature, currentTile);
                while (true)
                {
                    if (!currentTarget.applied && animationSequence.ScanEvents())
                    {
                        for (int i = animationSequence.currentEvents.Count - 1; i >= 0; i--)
                        {
                            if (animationSequence.currentEvents[i] == actionAnimationEvent)
                            {
                                TryApply(currentTile);
                                currentTarget.applied = true;
                                break;
                            }
                        }
                    }
                    if (animationSequence.CheckFinished() || currentTarget.applied)
                    {
                        break;
                    }
                    yield return null;
                }
            }
            if (!currentTarget.applied)
            {
                TryApply(currentTile);
                currentTarget.applied = true;
            }
            previousTile = currentTile;
            targets.Add(currentTarget);
            bounce++;
        }
        // Waits for every queued animation, including the tails of each hit, before finishing the
        // action.
        while (!animationSequence.CheckFinished())
        {
            yield return null;
        }
        FinishAction();
        _damageIndex = 0;
    }

    protected override void Apply(FieldTile target)
    {
        if (target == null || target.creature == null)
        {
            return;
        }
        // An entry with maxValue ≤ 0 deals nothing but still uses up its slot. A tile with no
        // creature returns before the index advances, so the next hit reuses that entry.
        if (_damageIndex < damage.Length && damage[_damageIndex].maxValue > 0)
        {
            target.creature.TakeActionDamage(owner, this, damage[_damageIndex], Fix64.One, animationSequence);
        }
        _damageIndex++;
    }

    public override bool CanProvokeRetaliation(CreatureStack retaliator)
    {
        return false;
    }

    public override bool CanRetaliate()
    {
        return false;
    }

    public override int GetDistanceToAct(FieldTile tile, out FieldTile from)
    {
        // The bolt is cast from where the owner stands, so every tile reports distance 0 and needs
        // no movement.
        from = owner != null ? owner.tile : null;
        return 0;
    }

    private struct SubTarget
    {
        public FieldTile tile;
        public bool applied;
    }
}
