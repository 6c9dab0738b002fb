/*
 * Applies one action to a fixed pattern of tiles around the chosen target and keeps the hits in
 * step with animation. Logic turns the offsets into a compact list of SubTarget entries and plays
 * the main start animation. On each frame it scans that animation's events: the action event sends
 * every target through TryApply, and the per-target trigger starts a pooled sequence on each tile.
 * Per-tile sequences can also deliver the hit to targets not yet applied, and each is released
 * when it finishes. Targets still unapplied when the animations end, or when there is no start
 * animation, are applied afterwards, before FinishAction.
 */
using System.Collections.Generic;
using FixMath.NET;
using RalteNex;

[System.Serializable]
public class ActionAreaOffset
{
	public int x;
	public int y;
}

public class ActionArea : LegacyCreatureAction
{
	/// <summary>
	/// Offsets relative to the target tile; null entries and offsets that land off the field are
	/// skipped, so fewer tiles can be hit near the edges.
	/// </summary>
	public ActionAreaOffset[] tiles;
	public ActionDamage damage;
	public ActionEffect[] effects;
	public ActionTargetType affectedTargets;

	public string perTargetAnimationTrigger;
	/// <summary>
	/// Prototype passed to AnimationBase.GetAnimation once per target when the trigger event fires;
	/// if it is inactive in the hierarchy, the objects obtained from it are destroyed as their
	/// sequences finish.
	/// </summary>
	public AnimationBase perTargetAnimation;

	public override System.Collections.IEnumerator Logic(FieldTile target)
	{
		StartAction(target);
		
		// Sized for every offset, but only the first targetsCount entries are filled: ti advances
		// only for offsets that resolve to a tile, so a rejected slot is overwritten by the next
		// offset.
		SubTarget[] targets = new SubTarget[tiles != null ? tiles.Length : 0];
		
		int targetsCount = 0;
		if (tiles != null)
		{
			int ti = 0;
			foreach (var offset in tiles)
			{
				if (offset == null)
				{
					continue;
				}
				targets[ti].tile = battleScene.field.GetTileAtIndex(target.tileX + offset.x, target.tileY + offset.y);
				if (targets[ti].tile == null)
				{
					continue;
				}
				ti++;
			}
			targetsCount = ti;
		}

		// Loop state: applyHit and perTileStarted record which main-animation events were handled,
		// mainFinished stops event scanning, and destroyPerTarget records whether per-target
		// objects are destroyed on release.
		bool perTileStarted = false;
		bool applyHit = false;
		bool mainFinished = false;
		bool destroyPerTarget = false;
		
		PreAnimate(target);
		
		if (startActionAnimation != null)
		{
			animationSequence.Play(startActionAnimation, owner, targetTile);
			
			while (true)
			{
				if (!mainFinished)
				{
					// Main events are scanned only until both the hit and the per-target trigger
					// have been seen.
					if (!applyHit || !perTileStarted)
					{
						if (animationSequence.ScanEvents())
						{
							// Events are walked from last to first; once both flags are set the
							// loop breaks, and the remaining events in that batch are ignored.
							for (int i = animationSequence.currentEvents.Count - 1; i >= 0; i--)
							{
								if (!applyHit && animationSequence.currentEvents[i] == actionAnimationEvent)
								{
									for (int ti = 0; ti < targetsCount; ti++)
									{
										if (targets[ti].applied)
										{
											continue;
										}
										TryApply(targets[ti].tile);
										targets[ti].applied = true;
									}
									applyHit = true;
									
									if (perTileStarted)
									{
										break;
									}
								}
								if (!perTileStarted && perTargetAnimation != null && animationSequence.currentEvents[i] == perTargetAnimationTrigger)
								{
									if (!perTargetAnimation.gameObject.activeInHierarchy)
									{
										destroyPerTarget = true;
									}
									for (int ti = 0; ti < targetsCount; ti++)
									{
										var aniSeq = AnimationSequence.Acquire();
										targets[ti].animation = AnimationBase.GetAnimation(perTargetAnimation);
										targets[ti].sequence = aniSeq;
										// Each per-target play yields frames until the texture and
										// sound managers finish loading, so targets can start on
										// different frames.
										while (GlobalSingleton<PPTextureManager>.current.isLoading || GlobalSingleton<PPSoundManager>.current.isLoading)
										{
											yield return null;
										}
										aniSeq.Play(targets[ti].animation, owner, targets[ti].tile);
									}
									perTileStarted = true;
									
									if (applyHit)
									{
										break;
									}
								}
							}
						}
					}
				}
				
				// Stays true only if every started per-tile sequence has finished; slots whose
				// sequence is already null are skipped.
				var perTileDone = true;
				if (perTileStarted)
				{
					for (int ti = 0; ti < targetsCount; ti++)
					{
						if (targets[ti].sequence == null)
						{
							continue;
						}
						// A per-tile sequence applies the hit itself when it raises the action
						// event before the main sequence does.
						if (!targets[ti].applied && targets[ti].sequence.ScanEvents())
						{
							for (int i = targets[ti].sequence.currentEvents.Count - 1; i >= 0; i--)
							{
								if (targets[ti].sequence.currentEvents[i] == actionAnimationEvent)
								{
									TryApply(targets[ti].tile);
									targets[ti].applied = true;
								}
							}
						}
						if (targets[ti].sequence.CheckFinished())
						{
							// Returns the sequence acquired above and clears the slot, so it is
							// neither scanned nor released again.
							targets[ti].sequence.Release();
							targets[ti].sequence = null;
					
							if (destroyPerTarget && targets[ti].animation != null)
							{
								Destroy(targets[ti].animation.gameObject);
							}
							targets[ti].animation = null;
						}
						else
						{
							perTileDone = false;
						}
					}
				}
				
				// The loop ends only when the main sequence and all per-tile sequences are done;
				// otherwise it yields one frame.
				if (animationSequence.CheckFinished())
				{
					mainFinished = true;
					if (perTileDone)
					{
						break;
					}
				}
				
				yield return null;
			}
		}
		
		// Catches targets never hit, for example when startActionAnimation is null or the action
		// event never fired. Apply queues damage and effects on animationSequence, so the code
		// then waits for that sequence to finish.
		var wait = false;
		for (int ti = 0; ti < targetsCount; ti++)
		{
			if (!targets[ti].applied)
			{
				TryApply(targets[ti].tile);
				targets[ti].applied = true;
				wait = true;
			}
		}
		if (wait)
		{
			while (!animationSequence.CheckFinished())
			{
				yield return null;
			}
		}

		FinishAction();
	}

	/// <summary>
	/// Skips empty tiles, a None target type, and, when a player is known, creatures on the wrong
	/// side for Enemy or Ally. Damage is dealt only when maxValue is positive, then every effect is
	/// applied with the owner's count, or 1 without an owner.
	/// </summary>
	protected override void Apply(FieldTile target)
	{
		if (target == null || target.creature == null)
		{
			return;
		}
		if (affectedTargets == ActionTargetType.None)
		{
			return;
		}
		if (player != null)
		{
			if (affectedTargets == ActionTargetType.Enemy && !battleScene.IsEnemy(owner, player, target.creature))
			{
				return;
			}
			if (affectedTargets == ActionTargetType.Ally && !battleScene.IsAlly(owner, player, target.creature))
			{
				return;
			}
		}
		if (damage.maxValue > 0)
		{
			target.creature.TakeActionDamage(owner, this, damage, Fix64.One, animationSequence);
		}
		if (effects != null && effects.Length > 0)
		{
			foreach (var e in effects)
			{
				e.Apply(player, target.creature, owner != null ? owner.count : 1, animationSequence);
			}
		}
	}

	public override Fix64 GetAverageDamage(CreatureStack enemy)
	{
		var range = CreatureStack.CalculateDamageData(enemy, owner, this, damage, Fix64.One);
		var damageAvg = (range.minValue + range.maxValue) / (Fix64)2L;
		// Average of the damage range scaled by the expected critical bonus. Example: range 10 to
		// 20 gives 15; with 20 percent crits and a factor of 2 this is 15 × (1 + 0.2 × 1) = 18.
		return (Fix64.One + (Fix64)(long)damage.criticalPercent / (Fix64)100L * (Global.CriticalFactor - Fix64.One)) * damageAvg;
	}

	public override DamageInput GetDamageInput(FieldTile target)
	{
		return damage.CreateDamageInput(Fix64.One);
	}

	/// <summary>
	/// Area actions need no movement: the distance is 0 from the owner's own tile, whatever tile is
	/// asked about.
	/// </summary>
	public override int GetDistanceToAct(FieldTile tile, out FieldTile from)
	{
		from = owner != null ? owner.tile : null;
		return 0;
	}

	/// <summary>
	/// Area actions neither retaliate nor provoke retaliation.
	/// </summary>
	public override bool CanRetaliate()
	{
		return false;
	}

	public override bool CanProvokeRetaliation(CreatureStack retaliator)
	{
		return false;
	}

	/// <summary>
	/// Per-tile bookkeeping held in an array of structs, so fields are written in place through
	/// targets[ti] and not through a copy.
	/// </summary>
	private struct SubTarget
	{
		public FieldTile tile;
		public AnimationSequence sequence;
		public AnimationBase animation;
		public bool applied;
	}
}
