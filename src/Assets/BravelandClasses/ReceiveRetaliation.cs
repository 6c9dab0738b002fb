/*
 * Decides for each attacker whether the owner receives retaliation. It returns true when a roll
 * from Range(0,100) exceeds receiveRetaliationPercent, or when the attacker's creature level
 * exceeds maxLevel.
 */
using UnityEngine;
using FixMath.NET;
using BravelandOnline;

public class ReceiveRetaliationFeature : CreatureFeature
{
	public int receiveRetaliationPercent = 100;
	public int minLevel = 1, maxLevel = 5;

	public override CreatureStackEffect CreateEffect ()
	{
		return new Effect() { builder = this };
	}	

	class Effect : CreatureFeatureEffect
	{
		public ReceiveRetaliationFeature builder;

		public override bool ShouldReceiveRetaliation (CreatureStack source, AnimationSequence animationSequence)
		{
			return (BattleScene.current.random.Range (0,100) > builder.receiveRetaliationPercent) || (source.creature.metadata.level > builder.maxLevel);
		}
	}
}
