/*
 * Implements a targeted charge: the acting creature stops on the tile just before a creature it
 * targets in a straight line, then hits enemies on the tiles beyond it, with damage falling off by
 * distance. ProcessTarget finds the direction, stores it in the shared _direction field and moves
 * the target back one tile. Apply uses that stored direction, or finds it again if none was
 * stored, and resets it afterwards.
 */
using UnityEngine;
using RalteNex;

public class ActionTargetedBucher : TargetedCreatureAction
{
    public ActionDamage damage;

    public AnimationBase animationEffect;

    public int count;

    public ProjectileDirectionAnimation projectileAnimation;

    public int _direction = -1;

    private int distance;

    public override DamageInput GetDamageInput(FieldTile target)
    {
        // The damage preview uses the full factor of 1, not the falloff applied per tile in Apply.
        return this.damage.CreateDamageInput(1f.ToFix64());
    }

    protected override void ProcessTarget(ref FieldTile target)
    {
        this.distance = SingletonBehaviour<BattleScene>.current.GetDistance(this.owner.tile.index, new RalteNex.IntVector2(target.tileX, target.tileY), null);
        if (!target.creature)
        {
            return;
        }
        this._direction = this.GetDirection(target);
        if (this._direction == -1)
        {
            return;
        }
        // Stepping back one tile along the direction lands the owner next to the creature. If that
        // tile is off the field, the original target stays.
        FieldTile tileAtIndex = SingletonBehaviour<BattleScene>.current.field.GetTileAtIndex(target.index - Utilities.Directions[this._direction]);
        if ((bool)(Object)tileAtIndex)
        {
            target = tileAtIndex;
        }
    }

    protected override void Apply(FieldTile target)
    {
        if (this._direction == -1)
        {
            this._direction = this.GetDirection(target);
        }
        if (this._direction == -1)
        {
            return;
        }
        this.owner.SetPosition(target.transform.position);
        target.AttachStack(this.owner);
        if (this.damage.maxValue > 0)
        {
            RalteNex.IntVector2 a = target.index;
            // Starting from the landing tile, this walks count tiles outward, so the first tile
            // checked is the targeted creature's own tile.
            for (int i = 0; i < this.count; i++)
            {
                a += Utilities.Directions[this._direction];
                FieldTile tileAtIndex = SingletonBehaviour<BattleScene>.current.field.GetTileAtIndex(a);
                if (!((Object)tileAtIndex == (Object)null) && !((Object)tileAtIndex.creature == (Object)null) && SingletonBehaviour<BattleScene>.current.IsEnemy(this.owner, null, tileAtIndex.creature, null))
                {
                    // The factor is 1/(i+1). With count 3, the first tile takes full damage, the
                    // second half and the third a third. Tiles that are empty or hold non-enemies
                    // are skipped.
                    tileAtIndex.creature.TakeActionDamage(this.owner, this, this.damage, (1f / (float)(i + 1)).ToFix64(), this.animationSequence);
                }
            }
        }
        if ((bool)this.animationEffect)
        {
            if ((bool)this.projectileAnimation)
            {
                // The projectile vector spans all count tiles in the charge direction.
                this.projectileAnimation.projectileDirection = this.count * Utilities.Directions[this._direction];
            }
            AnimationBase animation = AnimationBase.GetAnimation(this.animationEffect);
            if ((bool)animation)
            {
                this.animationSequence.Play(animation, this.owner, target);
            }
        }
        // Clearing the direction makes the next use compute it again from scratch.
        this._direction = -1;
        SingletonBehaviour<BattleScene>.current.AddAnimateTileActionsAction(this.owner);
    }

    public override bool CanProvokeRetaliation(CreatureStack retaliator)
    {
        return false;
    }

    public override bool CanRetaliate()
    {
        return false;
    }

    public int GetDirection(FieldTile target)
    {
        // GetDirection returns the first of the six directions whose nonzero components have the
        // same sign as the offset and are no larger in size. Axis directions also need the other
        // offset to be zero, and -1 means none matched. For example, an offset of (0,3) against
        // direction (0,1) gives 3/1 > 0 and matches.
        int num = target.tileX - this.owner.tile.tileX;
        int num2 = target.tileY - this.owner.tile.tileY;
        int num3 = -1;
        for (int i = 0; i < 6; i++)
        {
            int x = Utilities.Directions[i].x;
            int y = Utilities.Directions[i].y;
            if (x == 0 && y != 0 && num == 0 && num2 / y > 0)
            {
                num3 = i;
                break;
            }
            if (y == 0 && x != 0 && num2 == 0 && num / x > 0)
            {
                num3 = i;
                break;
            }
            if (x != 0 && y != 0 && num / x > 0 && num2 / y > 0)
            {
                num3 = i;
                break;
            }
        }
        return num3;
    }
}
