/*
 * Extends the charge attack so that damage grows with the distance run and the charge halts at the
 * first activatable placeable on its path. ProcessTarget measures the distance, checks the path
 * and shifts the target as the parent class does. Apply moves the owner and, unless the charge was
 * halted, damages the row and plays the effect from the originally chosen tile. Logic drives these
 * steps itself. It stores the original tile, applies the action on the matching animation event or
 * once the animation ends, waits for the sequence to finish and then finishes the action.
 */
using UnityEngine;
using RalteNex;

public class ActionTargetedChampion : ActionTargetedBarbarian
{
    public float increasedDamage;

    /// <summary>
    /// Hex distance from the owner to the chosen target; GetDamageInput and ProcessTarget refresh
    /// it, and the damage multiplier uses it.
    /// </summary>
    private int distance;

    public override bool isTouchAttack => true;

    /// <summary>
    /// _shouldStop is set when the path meets a blocking placeable, and it suppresses both the
    /// damage and the effect; _needAttack is false when the final target tile holds no creature.
    /// </summary>
    private bool _shouldStop;
    private bool _needAttack;
    private FieldTile _initialTile;

    public override DamageInput GetDamageInput(FieldTile target)
    {
        // The multiplier is 1 + (distance - 1) * increasedDamage: distance 4 with increasedDamage
        // 0.25 gives 1.75, and distance 1 gives exactly 1.
        this.distance = BattleScene.current.GetDistance(this.owner.tile.index, new RalteNex.IntVector2(target.tileX, target.tileY));

        return this.damage.CreateDamageInput(FixMath.NET.Fix64.One + ((FixMath.NET.Fix64)this.distance - FixMath.NET.Fix64.One) * Utilities.ToFix64(this.increasedDamage));
    }

    protected override void ProcessTarget(ref FieldTile target)
    {
        this.distance = BattleScene.current.GetDistance(this.owner.tile.index, new RalteNex.IntVector2(target.tileX, target.tileY));

        // May replace target with the tile of a blocking placeable, so the creature check below
        // applies to that tile.
        this._shouldStop = this.TryGetStoppableTile(ref target);

        if (!target.creature)
        {
            this._needAttack = false;
            return;
        }

        this._needAttack = true;

        this._direction = this.GetDirection(target);
        if (this._direction == -1)
            return;

        var next = BattleScene.current.field.GetTileAtIndex(target.index - Utilities.Directions[this._direction]);
        if (next)
            target = next;
    }

    /// <summary>
    /// Walks dist tiles from the owner toward the target. It stops at the first tile holding an
    /// Activatable whose ignoreAbility is false, makes that tile the target and returns true. Tiles
    /// without placeables are skipped.
    /// </summary>
    bool TryGetStoppableTile(ref FieldTile target)
    {
        var dist = BattleScene.current.GetDistance(this.owner.tile.index, new RalteNex.IntVector2(target.tileX, target.tileY));

        var dir = this.GetDirection(target);

        var runner = BattleScene.current.field.GetTileAtIndex(this.owner.tile.index);

        for (int i = 0; i < dist; i++)
        {
            runner = BattleScene.current.field.GetTileAtIndex(runner.index + Utilities.Directions[dir]);

            if (runner.placeables == null) continue;

            for (int j = 0; j < runner.placeables.Count; j++)
            {
                var p = runner.placeables[j];
                var a = p as Activatable;

                if (a != null && !a.ignoreAbility)
                {
                    target = runner;
                    return true;
                }
            }
        }

        return false;
    }

    protected override void Apply(FieldTile target)
    {
        if (this._direction == -1)
            this._direction = this.GetDirection(target);

        if (this._direction == -1)
            return;

        this.owner.SetPosition(target.transform.position);
        target.AttachStack(this.owner);

        // A halted charge deals no damage.
        if (!this._shouldStop && this.damage.maxValue > 0)
        {
            RalteNex.IntVector2 idx = target.index;

            // Unlike the parent class, every tile in the row gets the same distance-scaled
            // multiplier rather than 1/(i+1).
            for (int i = 0; i < this.count; i++)
            {
                idx += Utilities.Directions[this._direction];

                FieldTile t = BattleScene.current.field.GetTileAtIndex(idx);
                if (!this._needAttack || t == null || t.creature == null ||
                    !BattleScene.current.IsEnemy(this.owner, null, t.creature, null))
                    continue;

                t.creature.TakeActionDamage(this.owner, this, this.damage, FixMath.NET.Fix64.One + ((FixMath.NET.Fix64)this.distance - FixMath.NET.Fix64.One) * Utilities.ToFix64(this.increasedDamage), this.animationSequence);
            }
        }

        if (!this._shouldStop)
        {
            if (this.animationEffect)
            {
                if (this.projectileAnimation)
                    this.projectileAnimation.projectileDirection = this.count * Utilities.Directions[this._direction];

                // The effect is anchored on the tile the player picked, not on the shifted landing
                // tile.
                AnimationBase animation = AnimationBase.GetAnimation(this.animationEffect);
                if (animation)
                    this.animationSequence.Play(animation, this.owner, this._initialTile);
            }
        }

        this._direction = -1;

        BattleScene.current.AddAnimateTileActionsAction(this.owner);
    }

    public override System.Collections.IEnumerator Logic(FieldTile target)
    {
        // A copy of the chosen tile, taken before ProcessTarget can change target; the animations
        // play there.
        this._initialTile = BattleScene.current.field.GetTileAtIndex(target.index);

        this.ProcessTarget(ref target);
        this.StartAction(target);

        var applied = false;

        this.PreAnimate(target);

        if (this.startActionAnimation != null)
        {
            this.animationSequence.Play(this.startActionAnimation, this.owner, this._initialTile);

            // Polls once per frame and applies the action on the first matching event, or on every
            // matching event if allowMultipleApply is set. The loop ends once the sequence reports
            // it has finished.
            for (;;)
            {
                if ((!applied || this.allowMultipleApply) && this.animationSequence.ScanEvents())
                {
                    // Scans the newest events first and applies at most once per scan.
                    for (int k = this.animationSequence.currentEvents.Count - 1; k >= 0; k--)
                    {
                        if (this.animationSequence.currentEvents[k] != this.actionAnimationEvent)
                            continue;

                        this.TryApply(target);

                        applied = true;

                        break;
                    }
                }

                if (this.animationSequence.CheckFinished())
                    break;

                yield return null;
            }
        }

        // Falls back to applying here when there was no start animation or its event never fired,
        // so the action still takes effect.
        if (!applied)
            this.TryApply(target);

        while (!this.animationSequence.CheckFinished())
            yield return null;

        this.FinishAction();
    }
}
