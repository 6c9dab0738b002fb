/*
 * Builds physical defense while the owner stays in place. At each turn start after round 1, if the
 * owner has not moved since the last one, a rooted level is added, up to maxIncreases. OnBeginMove
 * resets the levels to zero. Affect adds rooted × deltaIncreaseFactor to physical defense and
 * floors the result.
 */
using System.Collections;
using UnityEngine;
using BravelandOnline;
using FixMath.NET;
using RalteNex;

public class RootingFeature : CreatureFeature
{

	public AnimationBase animation;
	public float deltaIncreaseFactor;
	public int maxIncreases;
	
	public override CreatureStackEffect CreateEffect ()
	{
		return new Effect(this);
	}
	
	class Effect : CreatureFeatureEffect
	{
		RootingFeature _feature;
		int _rooted;
		bool move;
		
		public Effect(RootingFeature feature)
		{
			_feature = feature;
			activateBeforeTurn = true;
			_rooted = 0;
			move = false;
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
			// Example: defense 10, rooted 3 and a factor of 1.5 give floor(14.5) = 14.
			attributes.physicalDefense = (int)Fix64.Floor((Fix64)attributes.physicalDefense + (Fix64)_rooted * _feature.deltaIncreaseFactor.ToFix64());
		}
		
		
		public override IEnumerator OnBeforeNewTurn (AnimationSequence animationSequence)
		{
			// Round 1 never increments. A move since the last turn start blocks only this
			// increment, because move is cleared just after.
			if (_rooted + 1 <= _feature.maxIncreases && BattleScene.current.currentRound>1 && move == false)
			{
				_rooted++;
				AnimationBase animation = AnimationBase.GetAnimation (_feature.animation);
				if(animation) 
				{
					animationSequence.Play(animation, target, target.tile);
				}
			}
			
			move = false;
			target.SetAttributesDirty ();
			return null;
		}
		
		public override IEnumerator OnBeginMove (FieldTile from, FieldTile to)
		{
			// Moving drops all accumulated defense at once and marks attributes dirty so Affect
			// recomputes.
			_rooted = 0;
			move = true;
			target.SetAttributesDirty ();
			return null;
		}
	}
}
