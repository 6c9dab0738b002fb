/*
 * Melee attack that switches to effectedAnimation when the attacker carries an effect with id
 * effectId, and provokes retaliation only from stacks of at least minRetaliationLevel.
 */
using UnityEngine;

public class ActionMeleeEffectedRetaliation: ActionMelee
{
	// Inspector vars

	public string		effectId;
	public AnimationBase effectedAnimation;
	public int minRetaliationLevel;

	// Code vars

	private bool		_effected;

	// Methods

	public override bool CanProvokeRetaliation(CreatureStack retaliator)
	{
		// For example, with minRetaliationLevel 3 a level-2 retaliator gets false even when the
		// base check passes.
		return base.CanProvokeRetaliation(retaliator) &&
			retaliator.creature.metadata.level >= minRetaliationLevel;
	}

	protected override void StartAction(FieldTile target)
	{
		_effected = false;
		var effects = owner.effects;
		if (effects != null)
		{
			for (int i = 0; i < effects.Count; i++)
				if (effects[i].id == effectId)
				{
					_effected = true;
					break;
				}
		}
		base.StartAction(target);
	}

	protected override IAnimation ResolveAnimation()
	{
		return _effected ? AnimationBase.GetAnimation(effectedAnimation) : base.ResolveAnimation();
	}
}
