/*
 * Melee that also hits the creature on the tile reached by adding the owner-to-target offset to
 * the target once more, using the same damage and effects. With the owner at (2, 3) and the target
 * at (3, 3), that tile is (4, 3). It is looked up before damage is dealt.
 */
using FixMath.NET;
using RalteNex;

public class ActionMeleeDragon : ActionMelee
{
    protected override void Apply(FieldTile target)
    {
        int deltaX = target.tileX - owner.tile.tileX;
        int deltaY = target.tileY - owner.tile.tileY;
        CreatureStack creature = target.creature;
        FieldTile behindTile = SingletonBehaviour<BattleScene>.current.field.GetTileAtIndex(target.tileX + deltaX, target.tileY + deltaY);
        CreatureStack behindCreature = null;
        if (behindTile != null && behindTile.creature != null)
        {
            behindCreature = behindTile.creature;
        }
        // The second creature is damaged only when the main target was alive and damage is
        // positive; its own isDead state is not checked.
        if (creature != null && !creature.isDead && damage.maxValue > 0)
        {
            target.creature.TakeActionDamage(owner, this, damage, Fix64.One, animationSequence);
            if (behindCreature != null)
            {
                behindCreature.TakeActionDamage(owner, this, damage, Fix64.One, animationSequence);
            }
        }
        if (effects != null && effects.Length > 0)
        {
            foreach (ActionEffect actionEffect in effects)
            {
                // Effects reach the second creature only while the main target is alive, so
                // killing the main target stops them for both.
                if (creature != null && !creature.isDead)
                {
                    CreatureActionExtensions.Apply(actionEffect, player, creature, owner != null ? owner.count : 1, animationSequence);
                    if (behindCreature != null)
                    {
                        CreatureActionExtensions.Apply(actionEffect, player, behindCreature, owner != null ? owner.count : 1, animationSequence);
                    }
                }
            }
        }
    }
}
