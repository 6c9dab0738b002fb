/*
 * Attack that ignores the chosen target in Apply and instead strikes up to three tiles around the
 * owner, one per call, hitting only enemies. counter picks the tile. Call 1 hits (x, y−1) when not
 * looking left and (x, y+1) when looking left. Call 2 hits (x+1, y) or (x−1, y). Call 3 hits (x+1,
 * y+1) or (x−1, y−1). Later calls hit nothing. StartAction fully replaces the base: it resets
 * counter, stores targetTile, turns the owner, resolves the animation, acquires a sequence and
 * notifies the owner's effects.
 */
using FixMath.NET;
using UnityEngine;
using RalteNex;

public class ActionMeleeCerberus : ActionMelee
{
    private int counter;

    public ActionMeleeCerberus()
    {
        counter = 0;
    }

    protected override void StartAction(FieldTile target)
    {
        // Resetting here makes the three strikes count per action rather than across actions.
        counter = 0;
        targetTile = target;
        if (owner != null && !owner.isDead)
        {
            // Look receives whether the target lies at a smaller x than the owner; equal x, within
            // Mathf.Epsilon, leaves the facing unchanged.
            float deltaX = owner.tile.transform.position.x - target.transform.position.x;
            if (Mathf.Abs(deltaX) > Mathf.Epsilon)
            {
                owner.creature.Look(deltaX > 0f);
            }
        }
        startActionAnimation = ResolveAnimation();
        animationSequence = AnimationSequence.Acquire();
        if (owner != null && owner.effects != null)
        {
            for (int i = 0; i < owner.effects.Count; i++)
            {
                // Each of the owner's effects is told that the action animation is starting, with
                // the freshly acquired sequence.
                owner.effects[i].OnActionAnimationStart(this, animationSequence);
            }
        }
    }

    protected override void Apply(FieldTile target)
    {
        counter++;
        // Third call: diagonal tile. For an owner at (4, 2) not looking left this is (5, 3); when
        // looking left it is (3, 1).
        if (counter == 3)
        {
            if (!owner.creature.isLookingLeft)
            {
                FieldTile tile = targetTile.field.GetTileAtIndex(owner.tile.tileX + 1, owner.tile.tileY + 1);
                if (tile == null)
                {
                    return;
                }
                CreatureStack creature = tile.creature;
                if (creature != null && SingletonBehaviour<BattleScene>.current.IsEnemy(owner, null, creature, null) && damage.maxValue > 0)
                {
                    creature.TakeActionDamage(owner, this, damage, Fix64.One, animationSequence);
                }
            }
            else
            {
                FieldTile tile = targetTile.field.GetTileAtIndex(owner.tile.tileX - 1, owner.tile.tileY - 1);
                if (tile == null)
                {
                    return;
                }
                CreatureStack creature = tile.creature;
                if (creature != null && SingletonBehaviour<BattleScene>.current.IsEnemy(owner, null, creature, null) && damage.maxValue > 0)
                {
                    creature.TakeActionDamage(owner, this, damage, Fix64.One, animationSequence);
                }
            }
        }
        // Second call: the horizontal neighbour on the facing side, e.g. (5, 2) or (3, 2) for an
        // owner at (4, 2).
        if (counter == 2)
        {
            if (!owner.creature.isLookingLeft)
            {
                FieldTile tile = targetTile.field.GetTileAtIndex(owner.tile.tileX + 1, owner.tile.tileY);
                if (tile == null)
                {
                    return;
                }
                CreatureStack creature = tile.creature;
                if (creature != null && SingletonBehaviour<BattleScene>.current.IsEnemy(owner, null, creature, null) && damage.maxValue > 0)
                {
                    creature.TakeActionDamage(owner, this, damage, Fix64.One, animationSequence);
                }
            }
            else
            {
                FieldTile tile = targetTile.field.GetTileAtIndex(owner.tile.tileX - 1, owner.tile.tileY);
                if (tile == null)
                {
                    return;
                }
                CreatureStack creature = tile.creature;
                if (creature != null && SingletonBehaviour<BattleScene>.current.IsEnemy(owner, null, creature, null) && damage.maxValue > 0)
                {
                    creature.TakeActionDamage(owner, this, damage, Fix64.One, animationSequence);
                }
            }
        }
        // First call: the vertical neighbour, whose direction flips with facing, e.g. (4, 1) when
        // not looking left and (4, 3) when looking left.
        if (counter == 1)
        {
            if (!owner.creature.isLookingLeft)
            {
                FieldTile tile = targetTile.field.GetTileAtIndex(owner.tile.tileX, owner.tile.tileY - 1);
                if (tile == null)
                {
                    return;
                }
                CreatureStack creature = tile.creature;
                if (creature != null && SingletonBehaviour<BattleScene>.current.IsEnemy(owner, null, creature, null) && damage.maxValue > 0)
                {
                    creature.TakeActionDamage(owner, this, damage, Fix64.One, animationSequence);
                }
            }
            else
            {
                FieldTile tile = targetTile.field.GetTileAtIndex(owner.tile.tileX, owner.tile.tileY + 1);
                if (tile == null)
                {
                    return;
                }
                CreatureStack creature = tile.creature;
                if (creature != null && SingletonBehaviour<BattleScene>.current.IsEnemy(owner, null, creature, null) && damage.maxValue > 0)
                {
                    creature.TakeActionDamage(owner, this, damage, Fix64.One, animationSequence);
                }
            }
        }
    }
}
