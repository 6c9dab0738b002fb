/*
 * Works like ActionTeleport, but first damages an enemy standing on the tile under the owner's
 * current world position and plays applyAnimation there. last_tile is cleared on every IsAvailable
 * call. It stops the same tile from being hit twice until then.
 */
using RalteNex;
using UnityEngine;


public class ActionTeleportDragonBlack : ActionTeleport
{
    FieldTile last_tile;

    public ActionDamage damage;
    public AnimationBase applyAnimation;

    public override bool IsAvailable()
    {
        last_tile = null;
		if (!base.IsAvailable())
			return false;
		
		if (owner != null)
		{
            if (owner.GetEffectiveAttributes().effectiveSpeed == 0)
                return false;
		}
		return true;
	}
	
	protected override void Apply(FieldTile target)
	{
		BattleScene battleScene = BattleScene.current;
		Field field = battleScene.field;
        FieldTile tile = field.GetTileAtPosition(owner.transform.position);
        if (tile.creature != null && tile != last_tile && battleScene.IsEnemy(owner, null, tile.creature, null))
        {
            tile.creature.TakeActionDamage(owner, this, damage, FixMath.NET.Fix64.One, animationSequence);

            if (animationSequence != null && applyAnimation)
            {
                AnimationBase animation = AnimationBase.GetAnimation(applyAnimation);
                animationSequence.Play(animation, tile.creature, tile);
            }
            last_tile = tile;
        }
		
		// If the target is occupied, the damage above is still dealt but the owner does not move.
		if (!target.IsFreeForCreature(owner.creature))
			return;
		
		owner.SetPosition(target.transform.position);
		target.AttachStack(owner);
		BattleScene.current.AnimateTileActions(owner, animationSequence);
	}
}
