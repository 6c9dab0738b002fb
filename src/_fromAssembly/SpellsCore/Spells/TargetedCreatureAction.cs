/*
 * Gives a creature action the same delegation to an ActionTargetingBase component as
 * TargetedSpell. Initialize and UpdateState always forward to targeting, as do the target,
 * distance, enumeration and waiting-state calls. Only ModifyTileAccent and ProcessTouch check for
 * a missing targeting and return false.
 */
using System.Collections.Generic;

public abstract class TargetedCreatureAction : CreatureAction, ITargetedAction
{
	public ActionTargetingBase targeting;

	public override void Initialize()
	{
		base.Initialize();
		// Runs after the base setup, so the targeting is bound to an initialized action.
		targeting.Initialize(this);
	}

	public override void UpdateState()
	{
		base.UpdateState();
		targeting.UpdateState();
	}

	public sealed override ActionTargetType GetTargetType()
	{
		return targeting.GetTargetType();
	}

	public sealed override ActionTargetCheckInfo MarkTarget(FieldTile target, bool retaliation)
	{
		return targeting.CheckTarget(target);
	}

	/// <summary>
	/// Sealed here as well, so subclasses always get the targeting's distance and source tile.
	/// </summary>
	public sealed override int GetDistanceToAct(FieldTile tile, out FieldTile from)
	{
		return targeting.GetDistanceToAct(tile, out from);
	}

	public sealed override IEnumerable<ActionTarget> EnumerateCreatureTargets()
	{
		return targeting.EnumerateCreatureTargets();
	}

	public ActionTargetingBase GetTargeting()
	{
		return targeting;
	}

	public override void StartWaitingState(WaitingForPlayerActionState state)
	{
		targeting.StartWaitingState(state);
	}

	public override void FinishWaitingState(WaitingForPlayerActionState state)
	{
		targeting.FinishWaitingState(state);
	}

	public override bool ModifyTileAccent(FieldTile tile, ActionTargetCheckInfo check, ref FieldTileAccent accent)
	{
		if (targeting != null)
		{
			return targeting.ModifyTileAccent(tile, check, ref accent);
		}
		return false;
	}

	public override bool ProcessTouch(FieldTile tile)
	{
		if (targeting != null)
		{
			return targeting.ProcessTouch(tile);
		}
		return false;
	}
}
