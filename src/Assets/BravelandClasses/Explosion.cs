/*
 * Kills the owning stack after a set number of its turns. Each OnNewTurn increments a lifetime
 * counter and calls Die once the counter reaches rounds.
 */
using System.Collections;
using UnityEngine;
using FixMath.NET;
using BravelandOnline;

public class ExplosionFeature : CreatureFeature
{
	public int rounds = 0;

	public override CreatureStackEffect CreateEffect ()
	{
		return new Effect (this);
	}
	
	class Effect : CreatureFeatureEffect
	{
		ExplosionFeature _feature;

		int _lifeTime = 0;
		
		public Effect (ExplosionFeature feature)
		{
			_feature = feature;
			activateBeforeTurn = true;
		}
		
		public override IEnumerator OnNewTurn (AnimationSequence animationSequence)
		{
			_lifeTime++;
			
			// With rounds 3, the stack dies on the third OnNewTurn. With rounds 0 or 1, it dies on
			// the first.
			if (_lifeTime < _feature.rounds) {
				return null;
			}

			target.Die (animationSequence, null, null, null, ActionDamageFlags.None);
			return null;
		}
	}
	
}
