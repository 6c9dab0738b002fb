/*
 * Ranged action that only targets creatures on the owner's own row. GetDirection accepts a target
 * only along a direction with y equal to 0, and only when every tile between owner and target
 * exists and holds no creature. MarkTarget refuses anything GetDirection rejects. It then applies
 * the retaliation, melee-proximity and accurate-range rules, marking ActionHalf where damage would
 * be reduced. Damage and effects come from the base Apply.
 */
using FixMath.NET;
using System;
using UnityEngine;
using RalteNex;

public class ActionRangedDemoness : ActionRanged
{
	/// <summary>
	/// Direction index for the current target, set by ProcessTarget; -1 when the target is off-row
	/// or blocked.
	/// </summary>
	private int _direction;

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
		// In retaliation or melee-range use, the target must be exactly one direction step away.
		// Retaliation returns Action when proximityDamageFactor is at least 1, else ActionHalf.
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
		ActionTargetCheckInfo result = base.MarkTarget(target, retaliation);
		if (result == ActionTargetCheckInfo.Action && this._inProximity && this.proximity == ActionRangedProximity.Melee && this.proximityDamageFactor < 1f)
		{
			result = ActionTargetCheckInfo.ActionHalf;
		}
		if (result == ActionTargetCheckInfo.Action && this.rangeAccurate > 0)
		{
			int distance = SingletonBehaviour<BattleScene>.current.GetDistance(target.tileX, target.tileY, this.owner.tile.tileX, this.owner.tile.tileY, null);
			if (distance > this.rangeAccurate)
			{
				result = ActionTargetCheckInfo.ActionHalf;
			}
		}
		return result;
	}

	public int GetDirection(FieldTile target)
	{
		if (target.creature == null)
		{
			return -1;
		}
		// The offset is owner minus target, so a match needs tileY equal to 0 and tileX with the
		// same sign as the direction's x. Example: owner (6,2), target (3,2), direction (1,0)
		// gives 3/1 = 3 > 0, and tiles (5,2) and (4,2) must be empty. An adjacent target ends the
		// walk at once. Only creatures and the field edge stop the line; passability is not
		// checked.
		int tileX = this.owner.tile.tileX - target.creature.tile.tileX;
		int tileY = this.owner.tile.tileY - target.creature.tile.tileY;
		int result = -1;
		for (int i = 0; i < 6; i++)
		{
			int x = Utilities.Directions[i].x;
			int y = Utilities.Directions[i].y;
			if (y == 0 && x != 0 && tileY == 0 && tileX / x > 0)
			{
				result = i;
				FieldTile tileAtIndex = SingletonBehaviour<BattleScene>.current.field.GetTileAtIndex(this.owner.tile.index);
				FieldTile tileAtIndex2 = SingletonBehaviour<BattleScene>.current.field.GetTileAtIndex(tileAtIndex.index - Utilities.Directions[result]);
				while (SingletonBehaviour<BattleScene>.current.field.GetTileAtIndex(target.creature.tile.index) != tileAtIndex2)
				{
					if (tileAtIndex2 == null)
					{
						return -1;
					}
					if (tileAtIndex2 != null && tileAtIndex2.creature != null)
					{
						return -1;
					}
					tileAtIndex2 = SingletonBehaviour<BattleScene>.current.field.GetTileAtIndex(tileAtIndex2.index - Utilities.Directions[result]);
				}
				break;
			}
		}
		return result;
	}
}
