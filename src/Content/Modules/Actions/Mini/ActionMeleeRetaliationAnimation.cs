// This action has custom retaliation CG which is played instead of melee attack animation

using UnityEngine;

using FixMath.NET;
using RalteNex;

/// <summary>
/// Melee attack that, while it is the battle's current retaliation and the position check flips the
/// owner, plays retaliationAnimation and scales its damage by retaliationDamageFactor.
/// </summary>
public class ActionMeleeRetaliationAnimation: ActionMelee
{
	public AnimationBase	retaliationAnimation;
	/// <summary>
	/// Set in ResolveAnimation and read later in Apply, so the damage factor follows the animation
	/// choice made for the same attack.
	/// </summary>
	private bool _inRetaliation;

	public float retaliationDamageFactor = 1;

	public override bool IsAvailable()
	{
		// Always available; the base availability checks are not consulted.
		return true;
	}

	protected override IAnimation ResolveAnimation()
	{
		_inRetaliation = false;
		if (SingletonBehaviour<BattleScene>.current.retaliation == this)
		{
			float xStart = owner.transform.position.x;
			bool  startLookingLeft = owner.creature.isLookingLeft;
			float xLeft = targetTile.creature.transform.position.x;
			// The startLookingLeft terms cancel out. The owner flips when player.lookLeft and it
			// stands left of the target, or when not lookLeft and it stands right of the target.
			if (player.lookLeft && (startLookingLeft && xStart < xLeft ||
				!startLookingLeft && xStart < xLeft) ||
				!player.lookLeft && (startLookingLeft && xStart > xLeft ||
				!startLookingLeft && xStart > xLeft))
			{
				owner.creature.Look(!owner.creature.isLookingLeft);
				_inRetaliation = true;
			}
		}

		if (_inRetaliation && retaliationAnimation != null)
		{
			var animation = AnimationBase.GetAnimation(retaliationAnimation);
			if (animation != null)
				return animation;
		}
		return base.ResolveAnimation();
	}

	protected override void Apply(FieldTile target)
	{
		var creature = target.creature;
		if (creature && !creature.isDead && damage.maxValue > 0)
			target.creature.TakeActionDamage(owner, this, damage,
				_inRetaliation ? retaliationDamageFactor.ToFix64() : Fix64.One, animationSequence);

		if (effects != null && effects.Length > 0)
		{
			foreach (var effect in effects)
			{
				if (creature && !creature.isDead)
					effect.Apply(player, creature, owner != null ? owner.count : 1, animationSequence);
			}
		}
	}
}
