/*
 * Raises the owner's initiative by one for each enemy stack that dies anywhere in the battle, up
 * to maxIncreases. OnGlobalDeath counts enemy deaths, marks attributes dirty and plays the
 * optional animation. Affect adds the current count.
 */
using UnityEngine;
using FixMath.NET;
using BravelandOnline;

public class MalevolentFeature : CreatureFeature
{
	public AnimationBase animation;

	public int deltaIncrease = 1, maxIncreases = 3;
	
	public override CreatureStackEffect CreateEffect ()
	{
		return new Effect(this);
	}

	class Effect : CreatureFeatureEffect
	{
		int increases = 0;
		MalevolentFeature _feature;

		public Effect (MalevolentFeature feature)
		{
			_feature = feature;
		}
			
		public override CreatureStackEffectType type
		{
			get
			{
				return CreatureStackEffectType.MechanicsHighlighted;
			}
		}
		
		public override void Affect (CreatureAttributes attributes)
		{
			// The count starts at 0, and OnGlobalDeath stops at maxIncreases. With a cap of 3,
			// three enemy deaths give +3 and later deaths add nothing.
			if (increases < 1 || increases > _feature.maxIncreases) {
				return;
			}
			attributes.initiative += increases;
		}

		public override void OnGlobalDeath (CreatureStack victim, CreatureStack killer, ActionBase action, AnimationSequence animationSequence)
		{
			// Decides enmity relative to the owner; deaths of allies are ignored.
			if (BattleScene.current.IsEnemy(this.target, null, victim, null) && (increases < _feature.maxIncreases)) {
				increases += 1;
				target.SetAttributesDirty ();
				AnimationBase animation = AnimationBase.GetAnimation (_feature.animation);
				if(animation) {
					animationSequence.Play(animation, this.target, this.target.tile);
				}
			}
		}
	}
}
