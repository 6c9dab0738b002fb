/*
 * Abstract base component that decides what an action may target. Subclasses report the kind of
 * target, whether a tile is valid, and how many steps the owner must move to act on a tile.
 * Initialize copies the action, owner and player from the action. SetOwner can later swap the
 * owner and the player. EnumerateCreatureTargets combines GetTargetType, the scene's ally and
 * enemy tests, and GetDistanceToAct to list the creatures the owner can reach. The other virtual
 * hooks do nothing by default.
 */
using RalteNex;
using UnityEngine;
using System.Collections.Generic;

public abstract class ActionTargetingBase : MonoBehaviour
{
	public ActionBase action { get; private set; }
	public BattlePlayerBase player { get; private set; }
	public CreatureStack owner { get; private set; }

	protected ActionTargetingBase ()
    {
    }

	public abstract ActionTargetType
        GetTargetType ();

    public abstract ActionTargetCheckInfo
        CheckTarget (FieldTile target);

	public virtual void
	Initialize (ActionBase action)
	{
		this.action = action;
		this.owner = action.owner;
		this.player = action.player;
	}

	public virtual void
	SetOwner (CreatureStack owner)
	{
		this.owner = owner;

		// The player is replaced only when the new owner exists and has a start player. Otherwise
		// the previous player stays.
		if (owner && owner.startPlayer)
			player = owner.startPlayer;
	}

	public virtual void
	Prepare ()
	{
	}

	public abstract int
	GetDistanceToAct (FieldTile tile, out FieldTile from);

	public virtual void
	FillTargets (List<FieldTile> targets)
	{
	}

	public virtual void
	UpdateState ()
	{
	}

	public virtual bool
	ModifyTileAccent (FieldTile tile, ActionTargetCheckInfo check, ref FieldTileAccent accent)
	{
		return false;
	}

	public virtual void
	StartWaitingState (WaitingForPlayerActionState state)
	{
	}

    public virtual void
        FinishWaitingState (WaitingForPlayerActionState state)
    {
    }

    public virtual IEnumerable<ActionTarget>
	EnumerateCreatureTargets ()
	{
		var type = GetTargetType ();

		// Only creature target kinds produce entries. Free-tile targeting yields nothing.
		if (type != ActionTargetType.Ally && type != ActionTargetType.Enemy && type != ActionTargetType.AnyCreature)
			yield break;

		foreach (var alive in BattleScene.current.aliveCreatures) {
			if ((type == ActionTargetType.Ally && BattleScene.current.IsAlly (owner, player, alive)
                    || type == ActionTargetType.Enemy && BattleScene.current.IsEnemy (owner, player, alive)
                    || type == ActionTargetType.AnyCreature)) {
				// Without an owner, each matching creature is listed at distance 0 with no
				// position to act from.
				if (owner == null) {
					yield return new ActionTarget
                    {
						stack = alive,
						distanceToAct = 0,
					};
				} else {
					var ap = owner.GetActionPoints ();
					FieldTile atkFrom;
					var dist = GetDistanceToAct (alive.tile, out atkFrom);

					// A negative distance means unreachable. Distance 0 is always kept, and any
					// other distance must be strictly below the action points. With 3 action
					// points, a distance of 2 is kept and a distance of 3 is dropped.
					if (dist >= 0 && (dist == 0 || dist < ap))
						yield return new ActionTarget
                        {
							stack = alive,
							distanceToAct = dist,
							positionToAct = atkFrom,
						};
				}
			}
		}
	}

	public virtual bool
	ProcessTouch (FieldTile tile)
	{
		return false;
	}
}
