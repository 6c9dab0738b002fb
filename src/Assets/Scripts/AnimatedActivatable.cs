/*
 * An Activatable whose effect comes from ActivatableApplicator components on the same object.
 * Activate first asks BeforeActivate whether to proceed, then optionally detaches from the tile
 * and plays the animation. The applicators run at the named animation event, or else once when the
 * animation ends. The object is then optionally destroyed, and AfterActivate runs last.
 * Applicators are looked up on first use and dropped before destruction.
 */
using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Declaration order matters: canBePassedThrough compares the numeric values, so only None passes
/// through, while isPassable is false only for None.
/// </summary>
public enum AnimatedActivatablePassability
{
	Full,
	Buildings,
	None,
}

public abstract class ActivatableApplicator : MonoBehaviour
{
	public abstract void Apply(AnimatedActivatable activatable, AnimationSequence animationSequence, CreatureStack activator);
}

public class AnimatedActivatable : Activatable
{
	public AnimatedActivatablePassability passability = AnimatedActivatablePassability.Full;
	public bool showTarget = true;
	public bool destroyOnActivate = true;

	public AnimationBase animation;
	public string animationEvent;

	/// <summary>
	/// Filled lazily by Apply from GetComponents.
	/// </summary>
	private ActivatableApplicator[] _applicators;


	public override bool isPassable
	{
		get { return passability != AnimatedActivatablePassability.None; }
	}

	protected override bool canBePassedThrough
	{
		get { return (int)passability > (int)AnimatedActivatablePassability.Buildings; }
	}

	public override bool markAsTarget
	{
		get { return showTarget; }
	}


	public virtual bool BeforeActivate(CreatureStack activator)
	{
		return true;
	}

	public virtual void AfterActivate(CreatureStack activator)
	{
	}


	public override IEnumerator Activate(AnimationSequence animationSequence, CreatureStack activator)
	{
		if (!BeforeActivate(activator))
		{
			yield break;
		}

		if (destroyOnActivate)
		{
			tile.DetachPlaceable(this);
		}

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
				// Applies at most once, on the first frame the animation reports the named event;
				// if the event never appears, the fallback below applies it.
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

		// Covers a missing animation, an animation with no event name, or an event that never
		// fired.
		if (!activated)
		{
			activated = true;
			Apply(animationSequence, activator);
		}

		if (destroyOnActivate)
		{
			if (_applicators != null)
			{
				Array.Clear(_applicators, 0, _applicators.Length);
				_applicators = null;
			}

			Destroy(gameObject);
		}

		// Still runs after Destroy is called, since Unity destroys the object at the end of the
		// frame.
		AfterActivate(activator);
	}

	private void Apply(AnimationSequence animationSequence, CreatureStack activator)
	{
		if (_applicators == null)
		{
			_applicators = GetComponents<ActivatableApplicator>();
		}

		for (int i = 0; i < _applicators.Length; ++i)
		{
			_applicators[i].Apply(this, animationSequence, activator);
		}
	}
}
