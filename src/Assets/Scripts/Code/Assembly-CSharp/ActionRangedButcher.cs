/*
 * Lets a ranged creature pull a lone target straight toward itself. GetDirection finds which of
 * the six grid directions leads from the owner to the target. It also checks that every tile
 * between them exists, is empty and is passable, and it refuses any creature above maxLevel.
 * MarkTarget and Apply both rely on that result. Apply moves the target onto the tile next to the
 * owner, remembers that tile, then deals damage and applies effects there. FinishAction starts a
 * coroutine that triggers activatable placeables on the remembered tile, then hands over to the
 * base finish.
 */
using FixMath.NET;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using RalteNex;

public class ActionRangedButcher : ActionRanged
{
	/// <summary>
	/// Highest creature level that can be pulled; GetDirection returns -1 for any target whose
	/// level is greater.
	/// </summary>
	public int maxLevel;

	/// <summary>
	/// Direction index chosen for the current target by ProcessTarget, or -1 when no straight,
	/// clear line exists.
	/// </summary>
	private int _direction;

	/// <summary>
	/// Tile the pulled creature ended on, set by Apply and read by FinishAction; null when nothing
	/// landed there.
	/// </summary>
	private FieldTile _endTile;

	protected override void ProcessTarget(ref FieldTile target)
	{
		this._direction = this.GetDirection(target);
		if (this._direction == -1)
		{
			return;
		}
	}

	public override ActionTargetCheckInfo MarkTarget(FieldTile target, bool retaliation)
	{
		int direction = this.GetDirection(target);
		if (direction == -1)
		{
			return ActionTargetCheckInfo.None;
		}
		// Adjacent targets are refused outright: a distance of 1 returns None before any other
		// check.
		int distance = SingletonBehaviour<BattleScene>.current.GetDistance(target.creature.tile.index, this.owner.tile.index, null);
		if (distance == 1)
		{
			return ActionTargetCheckInfo.None;
		}
		// For retaliation or melee-range use, the offset from owner to target must equal one of
		// the six single-step direction vectors. In retaliation the mark is Action only when
		// proximityDamageFactor is at least 1, otherwise ActionHalf.
		if (retaliation || (this._inProximity && this.proximity == ActionRangedProximity.Melee))
		{
			IntVector2 b = new IntVector2(target.tileX - this.owner.tile.tileX, target.tileY - this.owner.tile.tileY);
			bool flag = false;
			for (int i = 0; i < 6; i++)
			{
				if (b == Utilities.Directions[i])
				{
					flag = true;
					break;
				}
			}
			if (!flag)
			{
				return ActionTargetCheckInfo.None;
			}
			if (retaliation)
			{
				return (this.proximityDamageFactor >= 1f) ? ActionTargetCheckInfo.Action : ActionTargetCheckInfo.ActionHalf;
			}
		}
		// A full Action from the base check drops to ActionHalf when the melee proximity factor is
		// below 1, or when the target lies beyond rangeAccurate (for example rangeAccurate 3 and
		// distance 5).
		ActionTargetCheckInfo result = base.MarkTarget(target, retaliation);
		if (result == ActionTargetCheckInfo.Action && this._inProximity && this.proximity == ActionRangedProximity.Melee && this.proximityDamageFactor < 1f)
		{
			result = ActionTargetCheckInfo.ActionHalf;
		}
		if (result == ActionTargetCheckInfo.Action && this.rangeAccurate > 0)
		{
			int distance2 = SingletonBehaviour<BattleScene>.current.GetDistance(target.tileX, target.tileY, this.owner.tile.tileX, this.owner.tile.tileY, null);
			if (distance2 > this.rangeAccurate)
			{
				result = ActionTargetCheckInfo.ActionHalf;
			}
		}
		return result;
	}

	protected override void Apply(FieldTile target)
	{
		// Recomputes the direction and attaches the target stack to the tile one step from the
		// owner along it, so the target ends adjacent to the owner.
		int direction = this.GetDirection(target);
		FieldTile tileAtIndex = SingletonBehaviour<BattleScene>.current.field.GetTileAtIndex(this.owner.tile.index);
		FieldTile tileAtIndex2 = SingletonBehaviour<BattleScene>.current.field.GetTileAtIndex(tileAtIndex.index - Utilities.Directions[direction]);
		tileAtIndex2.AttachStack(target.creature);
		CreatureStack creature = tileAtIndex2.creature;
		// If the tile is still empty after the attach, _endTile is cleared, so FinishAction's
		// coroutine does nothing.
		if (!creature)
		{
			this._endTile = null;
			return;
		}
		this._endTile = tileAtIndex2;
		// Damage uses a fixed factor of one, with no range or proximity scaling; effects scale by
		// the owner's stack count, or by 1 without an owner.
		ActionEffectApplyData[] targets = CreatureActionExtensions.PreAnimate(this.effects, creature, this.animationSequence);
		if (this.damage.maxValue > 0)
		{
			creature.TakeActionDamage(this.owner, this, this.damage, Fix64.One, this.animationSequence);
		}
		CreatureActionExtensions.Apply(targets, this.player, creature, (!(this.owner != null)) ? 1 : this.owner.count, this.animationSequence);
	}

	/// <summary>
	/// The offset is owner minus target, so the target lies at the owner minus k steps of a
	/// matching direction. A direction matches when the integer quotient of each relevant offset
	/// component by the direction's component is positive: same sign and at least one step.
	/// Example: owner (5,3), target (2,3), direction (1,0) gives 3/1 = 3 &gt; 0, and the walk then
	/// visits (4,3) and (3,3) before reaching (2,3). The first matching direction wins; no match
	/// returns -1.
	/// </summary>
	public int GetDirection(FieldTile target)
	{
		if (target.creature == null)
		{
			return -1;
		}
		if (target.creature.creature.metadata.level > this.maxLevel)
		{
			return -1;
		}
		int tileX = this.owner.tile.tileX - target.creature.tile.tileX;
		int tileY = this.owner.tile.tileY - target.creature.tile.tileY;
		int result = -1;
		for (int i = 0; i < 6; i++)
		{
			int x = Utilities.Directions[i].x;
			int y = Utilities.Directions[i].y;
			if (x == 0 && y != 0 && tileX == 0 && tileY / y > 0)
			{
				result = i;
				FieldTile tileAtIndex = SingletonBehaviour<BattleScene>.current.field.GetTileAtIndex(this.owner.tile.index);
				FieldTile tileAtIndex2 = SingletonBehaviour<BattleScene>.current.field.GetTileAtIndex(tileAtIndex.index - Utilities.Directions[result]);
				// Walks from the owner toward the target. Any null or occupied tile, or any tile
				// that is not isPassableThrough2, met before the target returns -1, so pulls never
				// cross an obstacle.
				while (SingletonBehaviour<BattleScene>.current.field.GetTileAtIndex(target.creature.tile.index) != tileAtIndex2)
				{
					if (tileAtIndex2 == null || tileAtIndex2.creature != null || !tileAtIndex2.isPassableThrough2)
					{
						return -1;
					}
					tileAtIndex2 = SingletonBehaviour<BattleScene>.current.field.GetTileAtIndex(tileAtIndex2.index - Utilities.Directions[result]);
				}
				break;
			}
			else if (y == 0 && x != 0 && tileY == 0 && tileX / x > 0)
			{
				result = i;
				FieldTile tileAtIndex3 = SingletonBehaviour<BattleScene>.current.field.GetTileAtIndex(this.owner.tile.index);
				FieldTile tileAtIndex4 = SingletonBehaviour<BattleScene>.current.field.GetTileAtIndex(tileAtIndex3.index - Utilities.Directions[result]);
				while (SingletonBehaviour<BattleScene>.current.field.GetTileAtIndex(target.creature.tile.index) != tileAtIndex4)
				{
					if (tileAtIndex4 == null || tileAtIndex4.creature != null || !tileAtIndex4.isPassableThrough2)
					{
						return -1;
					}
					tileAtIndex4 = SingletonBehaviour<BattleScene>.current.field.GetTileAtIndex(tileAtIndex4.index - Utilities.Directions[result]);
				}
				break;
			}
			else if (x != 0 && y != 0 && tileX / x > 0 && tileY / y > 0)
			{
				result = i;
				FieldTile tileAtIndex5 = SingletonBehaviour<BattleScene>.current.field.GetTileAtIndex(this.owner.tile.index);
				FieldTile tileAtIndex6 = SingletonBehaviour<BattleScene>.current.field.GetTileAtIndex(tileAtIndex5.index - Utilities.Directions[result]);
				while (SingletonBehaviour<BattleScene>.current.field.GetTileAtIndex(target.creature.tile.index) != tileAtIndex6)
				{
					if (tileAtIndex6 == null || tileAtIndex6.creature != null || !tileAtIndex6.isPassableThrough2)
					{
						return -1;
					}
					tileAtIndex6 = SingletonBehaviour<BattleScene>.current.field.GetTileAtIndex(tileAtIndex6.index - Utilities.Directions[result]);
				}
				break;
			}
		}
		return result;
	}

	/// <summary>
	/// Coroutine that triggers each Activatable placeable on the tile in turn. It relays every
	/// value yielded by that placeable's Activate enumerator, then waits frame by frame until the
	/// placeable's own animation sequence finishes, releases it and moves on. It ends at once for a
	/// null tile, a tile without placeables or a tile with no creature.
	/// </summary>
	private IEnumerator CheckPlacables(FieldTile to)
	{
		if (to == null || to.placeables == null || to.creature == null)
		{
			yield break;
		}
		int i = 0;
		while (i < to.placeables.Count)
		{
			Placeable t = to.placeables[i];
			Activatable activatable = t as Activatable;
			if (activatable != null)
			{
				AnimationSequence ans = AnimationSequence.Acquire();
				IEnumerator en = activatable.Activate(ans, to.creature);
				if (en != null)
				{
					while (en.MoveNext())
					{
						object obj = en.Current;
						yield return obj;
					}
				}
				while (!ans.CheckFinished())
				{
					yield return null;
				}
				ans.Release();
			}
			i++;
		}
	}

	protected override void FinishAction()
	{
		// Unity runs a started coroutine synchronously up to its first yield, so placeables that
		// yield nothing act before base.FinishAction runs.
		base.StartCoroutine(this.CheckPlacables(this._endTile));
		base.FinishAction();
	}
}
