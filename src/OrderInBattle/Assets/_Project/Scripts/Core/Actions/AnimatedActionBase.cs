/*
 * Runs an action as a coroutine. Logic adjusts the target, then StartAction sets facing, acquires
 * an AnimationSequence and notifies owner effects. While the start animation plays, each frame's
 * events are scanned for actionAnimationEvent, which triggers TryApply. If that event never fires,
 * or there is no animation, TryApply runs once afterwards. Logic then waits for the sequence, and
 * FinishAction releases it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using RalteNex;


public abstract class AnimatedActionBase : ActionBase
{
	public AnimationBase actionAnimation;
	public string actionAnimationEvent;
	/// <summary>
	/// When set, every frame carrying the event applies again; otherwise only the first one does.
	/// </summary>
	public bool allowMultipleApply;

	protected FieldTile targetTile;
	protected IAnimation startActionAnimation;

    public AnimationSequence animationSequence { get; protected set; }
	
	public override IEnumerator Logic(FieldTile target)
	{
		ProcessTarget(ref target);
		StartAction(target);
		bool applied = false;
		PreAnimate(target);
		if (startActionAnimation != null)
		{
			animationSequence.Play(startActionAnimation, owner, targetTile);
	
			while (true)
			{
				if (!applied || allowMultipleApply)
				{
					// true if event overrided
					if (animationSequence.ScanEvents()) 
					{
						// Scans from the end and stops at the first match, so one frame applies at
						// most once.
						for (int i = animationSequence.currentEvents.Count - 1; i >= 0; i--)
							if (animationSequence.currentEvents[i] == actionAnimationEvent) 
							{
								TryApply(target);
								applied = true;
								break;
							}
					}
				}
	
				if (animationSequence.CheckFinished())
					break;

				yield return null;
			}
		}

		// A miss or evasion still counts as applied, so there is no second try.
		if (!applied)
			TryApply(target);

		while (!animationSequence.CheckFinished())
			yield return null;
		
		FinishAction();
	}
	
	protected virtual void ProcessTarget(ref FieldTile target)
	{
	}
	
	protected virtual void StartAction(FieldTile target)
	{
		targetTile = target;
		if (owner != null && !owner.isDead)
		{
			float diff = owner.tile.transform.position.x - target.transform.position.x;
			if (Mathf.Abs(diff) > Mathf.Epsilon) 
			    owner.creature.Look(diff > 0f);
		}
		startActionAnimation = ResolveAnimation();
		this.animationSequence = AnimationSequence.Acquire();
		
		// process ActionEffects that listen to action animation events
		if (owner != null && owner.effects != null)
		{
			for (int i = 0; i < owner.effects.Count; i++)
				owner.effects[i].OnActionAnimationStart(this, this.animationSequence);
		}
	}
	
	protected virtual IAnimation ResolveAnimation()
	{
		return AnimationBase.GetAnimation(actionAnimation);
	}
	
	protected virtual void FinishAction()
	{
		startActionAnimation = null;
		targetTile = null;
		if (owner != null && !owner.isDead)
			owner.creature.SetIdle();
		// The sequence is released last and must not be used after FinishAction.
		animationSequence.Release();
	}

	protected virtual void PreAnimate(FieldTile target)
	{
	}
	
	protected virtual bool TryApply(FieldTile target)
	{
		// building action state
		ActionState state = new ActionState();
		
		// Effects on both sides may edit the state, and BeforeAction gets the final say.
		if (target && target.creature)
		{
			if (owner && owner.effects != null)
			{
				for (int i = 0; i < owner.effects.Count; i++)
					owner.effects[i].BeforeSendAction(this, target.creature, ref state);
			}
			
			if (target.creature.effects != null)
			{
				for (int i = 0; i < target.creature.effects.Count; i++)
					target.creature.effects[i].BeforeReceiveAction(owner, this, ref state, animationSequence);
			}
		}
		
		BeforeAction(target, ref state);
		
		// On a miss or evasion, the marker is shown and Apply is skipped.
		if (state.result == ActionResult.Miss)
		{
			if (target.creature)
				BattleScene.current.ShowMiss(target.creature, animationSequence);
			return false;
		}
		
		if (state.result == ActionResult.Evasion)
		{
			if (target.creature)
				BattleScene.current.ShowEvasion(target.creature, animationSequence);
			return false;
		}
		
		Apply(target);
		return true;
	}
	
	protected virtual void BeforeAction(FieldTile target, ref ActionState state)
	{
	}
	
	protected abstract void Apply(FieldTile target);
}
