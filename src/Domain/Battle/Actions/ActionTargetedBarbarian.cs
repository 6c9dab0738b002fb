/*
 * Charges the owner in a straight hex direction up to the first creature on the target line. It
 * then strikes a row of tiles beyond its landing tile, with damage that falls off with distance.
 * ProcessTarget works out the direction and moves the target back one step so the owner stops in
 * front of the creature. Apply moves the owner, damages enemies along the row, plays an optional
 * effect and resets the shared _direction field to -1.
 */
using UnityEngine;
using RalteNex;

public class ActionTargetedBarbarian : TargetedCreatureAction
{
    public ActionDamage damage;
    public AnimationBase animationEffect;
    public int count;
    public ProjectileDirectionAnimation projectileAnimation;

    /// <summary>
    /// Index into Utilities.Directions, carried from ProcessTarget to Apply; -1 means it is not yet
    /// known or that no direction matches.
    /// </summary>
    public int _direction = -1;

    public ActionTargetedBarbarian()
    {
    }

    public override DamageInput GetDamageInput(FieldTile target)
    {
        return this.damage.CreateDamageInput(FixMath.NET.Fix64.One);
    }

    protected override void ProcessTarget(ref FieldTile target)
    {
        // Only a tile holding a creature is shifted; an empty target stays as it is, and Apply
        // works out the direction later.
        if (!target.creature)
            return;

        this._direction = this.GetDirection(target);
        if (this._direction == -1)
            return;

        // Steps one tile back toward the owner; if that tile does not exist, the original target
        // is kept.
        var next = BattleScene.current.field.GetTileAtIndex(target.index - Utilities.Directions[this._direction]);
        if (next)
            target = next;
    }

    protected override void Apply(FieldTile target)
    {
        if (this._direction == -1)
            this._direction = this.GetDirection(target);

        if (this._direction == -1)
            return;

        this.owner.SetPosition(target.transform.position);
        target.AttachStack(this.owner);

        if (this.damage.maxValue > 0)
        {
            RalteNex.IntVector2 idx = target.index;
            // Hits count tiles beyond the landing tile, and the i-th tile takes damage scaled by
            // 1/(i+1): with count 3 the factors are 1, 1/2 and 1/3. Only enemy stacks are hit; an
            // empty or missing tile still uses up a step.
            for (int i = 0; i < this.count; i++)
            {
                idx += Utilities.Directions[this._direction];
                FieldTile t = BattleScene.current.field.GetTileAtIndex(idx);
                if (t != null && t.creature != null &&
                    BattleScene.current.IsEnemy(this.owner, null, t.creature, null))
                    t.creature.TakeActionDamage(this.owner, this, this.damage, FixMath.NET.Fix64.One / (FixMath.NET.Fix64)(i + 1), this.animationSequence);
            }
        }

        if (this.animationEffect)
        {
            // The projectile is sent count tiles along the charge direction.
            if (this.projectileAnimation)
                this.projectileAnimation.projectileDirection =
                    this.count * Utilities.Directions[this._direction];

            AnimationBase animation = AnimationBase.GetAnimation(this.animationEffect);
            if (animation)
                this.animationSequence.Play(animation, this.owner, target);
        }

        // Reset so the next use works out its direction afresh.
        this._direction = -1;

        BattleScene.current.AddAnimateTileActionsAction(this.owner);
    }


    public override bool CanProvokeRetaliation(CreatureStack retaliator)
    {
        return false;
    }

    public override bool CanRetaliate()
    {
        return false;
    }

    /// <summary>
    /// Returns the first of the six directions whose offset points the same way as the delta from
    /// owner to target. Integer division is positive only when both values share a sign and the
    /// delta is at least as large as the offset, so a delta that matches no offset this way returns
    /// -1.
    /// </summary>
    public int GetDirection(FieldTile target)
    {
        int dx   = target.tileX - this.owner.tile.tileX;
        int dy   = target.tileY - this.owner.tile.tileY;
        int bestD = -1;
        for (int d = 0; d < 6; d++)
        {
            int cdx = Utilities.Directions[d].x;
            int cdy = Utilities.Directions[d].y;

            if (cdx == 0 && cdy != 0 && dx == 0 && dy / cdy > 0)
            {
                bestD = d;
                break;
            }

            if (cdy == 0 && cdx != 0 && dy == 0 && dx / cdx > 0)
            {
                bestD = d;
                break;
            }

            if (cdx != 0 && cdy != 0 && dx / cdx > 0 && dy / cdy > 0)
            {
                bestD = d;
                break;
            }
        }

        return bestD;
    }
}
