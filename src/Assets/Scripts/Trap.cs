/*
 * A one-shot tile trap. It ignores null and flying activators, and the owner's own creatures when
 * friendlyFire is off. It plays the animation and applies damage and effect at the named event, or
 * else once the animation ends. It then makes the activator skip its turn and destroys itself.
 */
using System.Collections;
using UnityEngine;
using RalteNex;

public class Trap : Activatable
{
	public AnimationBase animation;
	public string animationEvent;

	public BattlePlayerBase player;
	public int count = 1;
	public ActionDamage damage;
	public float damageFactor = 1.0f;
	public ActionEffect effect;
	public bool friendlyFire = true;


	public override bool isPassable
	{
		get { return true; }
	}

	public override bool ignoreAbility
	{
		get { return false; }
	}

	protected override bool canBePassedThrough
	{
		get { return true; }
	}

	public override bool canBeReplaced
	{
		get { return true; }
	}

	public override IEnumerator Activate(AnimationSequence animationSequence, CreatureStack activator)
	{
		if (activator == null || activator.creature.moveType == MoveType.Fly)
		{
			yield break;
		}

		// With friendlyFire off, the trap stays armed for creatures of its own player.
		if (!friendlyFire && player == activator.player)
		{
			yield break;
		}

		tile.DetachPlaceable(this);

		bool activated = false;
		

		var ani = AnimationBase.GetAnimation(animation);
		if (ani)
		{
			animationSequence.Play(ani, activator, activator.tile);
			if (string.IsNullOrEmpty(animationEvent))
			{
				do
				{
					yield return null;
				}
				while (!ani.isFinished);
			}
			else
			{
				do
				{
					if (!activated && ani.currentEvent == animationEvent)
					{
						activated = true;
						Apply(animationSequence, activator);
					}

					yield return null;
				}
				while (!ani.isFinished);
			}
		}

		if (!activated)
		{
			// it could be first version of animation results, so apply effect by default
			activated = true;
			Apply(animationSequence, activator);
		}

		// skip existence turn on steps
		if (activator)
		{
			// Stepping on the trap ends the activator's turn.
			activator.skipTurn = true;
		}


		Destroy(gameObject);
	}

	private void Apply(AnimationSequence animationSequence, CreatureStack activator)
	{
		var opacity = GetComponent<PPOpacityController>();
		opacity.opacity = 1.0f;

		if (damage.maxValue > 0)
		{
			// count and damageFactor (converted to Fix64) are passed to the damage, and the effect
			// uses the same count.
			activator.TakeActionDamage(null, count, null, damage, Utilities.ToFix64(damageFactor), animationSequence);
		}
		effect.Apply(null, activator, count, animationSequence);
	}
}
