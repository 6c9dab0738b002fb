/*
 * Adds fear to the wave damage for enemies whose creature level is at most maxFearLevel. When fear
 * takes hold, it plays fearAnimation and adds a fearIndicator copy at the creature's visual
 * height.
 */
using RalteNex;
using UnityEngine;



public class ActionWaveFear : ActionWave
{
	public int maxFearLevel;
	public AnimationBase fearAnimation;
	public FieldTileIndicator fearIndicator;

	protected override void ApplyPerTarget(FieldTile tile)
	{
		base.ApplyPerTarget(tile);
		
		CreatureStack target = tile.creature;
		// Rechecked after the damage, because the hit may have killed the stack.
		if (target && !target.isDead && target.creature.metadata.level <= maxFearLevel && BattleScene.current.IsEnemy(owner, player, target))
			if (ActionMeleeFear.ApplyFear(target, owner))
			{
				var animation = AnimationBase.GetAnimation(fearAnimation);
				if (animation)
					animationSequence.Play(animation, owner, tile);
                if (fearIndicator)
                {
                    var indicator = Instantiate(fearIndicator);
                    tile.AddIndicator(indicator, target.creature.visualHeight);
                }
			}
	}
}
