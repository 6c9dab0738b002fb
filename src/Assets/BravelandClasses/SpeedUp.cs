/*
 * Raises speed by one for each hit taken, up to maxIncreases. The effect's OnNewTurn removes the
 * bonus unless nextRound is set. OnDamageTaken sets nextRound when a hit lands after the owner has
 * finished its turn. The feature's OnNewTurn clears nextRound on the effect it created most
 * recently.
 */
using System.Collections;
using UnityEngine;
using FixMath.NET;
using BravelandOnline;

public class SpeedUpFeature : CreatureFeature
{
	public AnimationBase speedUpAnimation;
	public int maxIncreases = 1;
	
	/// <summary>
	/// Holds only the last effect created. OnNewTurn dereferences it, so CreateEffect must have run
	/// first.
	/// </summary>
	SpeedUpFeature.Effect _effect = null;
	
	public override CreatureStackEffect CreateEffect ()
	{
		_effect = new SpeedUpFeature.Effect (this);

		return _effect;
	}
	
	public override void OnNewTurn ()
	{
		_effect.nextRound = false;
	}		
		
	class Effect : CreatureFeatureEffect<SpeedUpFeature>
	{
		SpeedUpFeature _feature;
		public bool nextRound;
		int increases = 0;
		
		public Effect(SpeedUpFeature data) : base(data)
		{
			_feature = data;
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
			// Increases stays within 0 to maxIncreases, so with the default of 1 a single hit
			// gives +1 speed.
			if (increases < 1 || increases > _feature.maxIncreases) {
				return;
			}
			
			attributes.speed += increases;
		}
		
		public override void OnDamageTaken (CreatureStack source, ActionBase action, int value, bool critical, AnimationSequence animationSequence)
		{
			base.OnDamageTaken (source, action, value, critical, animationSequence);

			if (this.increases < this._feature.maxIncreases) {
				increases += 1;
				target.SetAttributesDirty ();
				AnimationBase animation = AnimationBase.GetAnimation (this.data.speedUpAnimation);
				if(animation)
				{
					animationSequence.Play(animation, this.target, this.target.tile);
				}
				// A hit taken after the owner's turn sets nextRound, which keeps the bonus through
				// the next OnNewTurn of this effect.
				if (target.hasFinishedTurn) {
					nextRound = true;
				}
			}
		}
		
		
		public override IEnumerator OnNewTurn (AnimationSequence animationSequence)
		{
			if (!nextRound) {
				// Resets the bonus and marks attributes dirty so the speed change is recomputed.
				increases = 0;
				target.SetAttributesDirty ();
			}
			return null;
		}		
	}
}
