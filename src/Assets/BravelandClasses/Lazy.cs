/*
 * Gives the owner, on each hit taken until it succeeds, a chance to gain +1 speed for the rest of
 * the effect's life. OnDamageTaken rolls against probability, sets applied, marks attributes dirty
 * and plays the speed-up animation. Affect adds the speed while applied is set.
 */
using UnityEngine;
using FixMath.NET;
using BravelandOnline;

public class LazyFeature : CreatureFeature
{
	public AnimationBase speedUpAnimation;
	public float probability = 0.5f;
	
	public int speedBonus { get { return 1; } private set { } }
	
	public override CreatureStackEffect CreateEffect()
	{
		return new Effect(this);
	}
	
	public override void OnNewTurn ()
	{
	}
		
	class Effect : CreatureFeatureEffect<LazyFeature>
	{
		bool applied = false;
		
		public Effect(LazyFeature data) : base(data)
		{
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
			if (applied) {
				attributes.speed += 1;
			}
		}
		
		public override void OnDamageTaken (CreatureStack source, ActionBase action, int value, bool critical, AnimationSequence animationSequence)
		{
			if (!applied) {
				// The roll fails when probability is below the random value, so a success needs a
				// value at most equal to probability.
				if (data.probability < BattleScene.current.random.value) {
					return;
				}
				applied = true;
				// Forces Affect to rerun so the speed bonus takes effect at once.
				target.SetAttributesDirty ();
				AnimationBase animation = AnimationBase.GetAnimation (data.speedUpAnimation);
				if(animation)
				{
					animationSequence.Play(animation, target, target.tile);
				}
			}
		}
		
	}
}
