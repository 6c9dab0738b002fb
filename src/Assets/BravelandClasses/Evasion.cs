/*
 * Lets the owner evade qualifying ranged or melee attacks with probability evasionProbability. The
 * attacker must be an enemy whose level lies within minLevel to maxLevel. BeforeReceiveAction
 * writes the evasion result into the action state and plays an optional animation. The private
 * _status field alternates, so two qualifying attacks in a row are never both evaded.
 */
using System.Collections;
using UnityEngine;
using FixMath.NET;
using LitJson;
using BravelandOnline;

public class EvasionFeature : CreatureFeature
{
	public AnimationBase animation;
	
	public float evasionProbability = 0.5f;

	public int minLevel = 1, maxLevel = 3;
	
	public override CreatureStackEffect CreateEffect ()
	{
		return new Effect(this);
	}
	
	public override void OnNewTurn ()
	{
		base.OnNewTurn ();
	}
	
	class Effect : CreatureFeatureEffect<EvasionFeature>
	{
		EvasionStatus _status;
	
		public Effect(EvasionFeature data) : base(data)
		{
			_status = EvasionStatus.Ignored;
			activateBeforeTurn = true;
		}
		
		public override IEnumerator OnBeforeNewTurn (AnimationSequence animationSequence)
		{
			return null;
		}
		
		public override void BeforeReceiveAction (CreatureStack source, ActionBase action, ref ActionState state, AnimationSequence animationSequence)
		{			
			// Leaves the action alone in any of these cases: another effect already set a result,
			// there is no source, or the source belongs to the same player. The same holds when
			// the probability is zero or less, when the attacker's level is outside minLevel to
			// maxLevel, when the owner has cantMove or skipTurn set, or when the action is neither
			// ranged nor melee.
			if ((state.result != ActionResult.None) || !source || (source.player == target.player) ||
				this.data.evasionProbability <= 0f || source.creature.metadata.level > this.data.maxLevel || source.creature.metadata.level < this.data.minLevel || 
				target.GetEffectiveAttributes().custom.Bool("cantMove") || target.GetEffectiveAttributes().custom.Bool("skipTurn") || (!(action is ActionRanged) && !(action is ActionMelee))) {
				return;
			}
			// Trace, starting from Ignored. A successful roll sets Applied and evades. The next
			// qualifying attack fails this test and takes the else branch, which resets the state
			// to Ignored, so that attack lands. Even a probability of 1 therefore evades only
			// every other qualifying attack.
			if ((_status != EvasionStatus.Applied) && ((data.evasionProbability >= 1f) || 
				(BattleScene.current.random.value < data.evasionProbability))) {
				_status = EvasionStatus.Applied;
				state.result = ActionResult.Evasion;
				if (this.data.animation) {
					// The stored animation is looked up through GetAnimation before it is played
					// on the owner's tile.
					AnimationBase a = AnimationBase.GetAnimation(this.data.animation);
					animationSequence.Play(a, target, target.tile);
				}
			} else if (_status == EvasionStatus.Applied) {
				_status = EvasionStatus.Ignored;
			}
		}
		
		enum EvasionStatus
		{
			Applied,
			Ignored
		}
		

	}
}
