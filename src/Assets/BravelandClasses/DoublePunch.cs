/*
 * Gives the owner a chance at an extra action when its default attack is answered by retaliation.
 * OnDamageDealt flags allowDoublePunch in the per-action data when the default action hits and is
 * not itself a retaliation. OnDamageTaken then runs when the owner is hit by a retaliation. If the
 * flag is present and no doublePunch key exists yet, it rolls once. With probability
 * successFactor, the roll asks the battle scene for another creature action.
 */
using UnityEngine;
using FixMath.NET;
using LitJson;
using BravelandOnline;

public class DoublePunchFeature : CreatureFeature
{
	public float successFactor = 0.3f;
	
	public override CreatureStackEffect CreateEffect ()
	{
		return new Effect (this);
	}

	class Effect : CreatureFeatureEffect
	{
		DoublePunchFeature _feature;

		public Effect (DoublePunchFeature feature)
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
		
		public override void OnDamageDealt (ActionBase action, CreatureStack target, int value, bool critical, AnimationSequence animationSequence)
		{
			if (action && (action == this.target.creature.defaultAction) &&
			    (action != BattleScene.current.retaliation)) {
				this.target.perActionData ["allowDoublePunch"] = true;
			}
		}
		
		public override void OnDamageTaken (CreatureStack source, ActionBase action, int value, bool critical, AnimationSequence animationSequence)
		{
			if (!action || (action != BattleScene.current.retaliation) ||
			    !target.perActionData.ContainsKey ("allowDoublePunch") || target.perActionData.ContainsKey ("doublePunch")) {
				return;
			}
			// Recorded before the roll. A further retaliation hit against the same per-action data
			// then returns early, so there is at most one roll whether it succeeded or not.
			target.perActionData ["doublePunch"] = true;
			if (BattleScene.current.random.value <= _feature.successFactor) {
				BattleScene.current.AddCreatureAction ();
			}
		}
	}
}
