/*
 * Melee attack that first deals raw damage equal to half the target's total hit points and then
 * its normal melee hit. It refuses any target whose leadership times stack count exceeds
 * leadershipFactor times the attacker's. Target marking, tile highlighting and touch handling each
 * repeat the same leadership comparison.
 */
using UnityEngine;
using System;

using FixMath.NET;
using RalteNex;

public class ActionMeleeHalf: ActionMelee
{
	// Inspector vars

	public GameObject	customIndicator;
	public int			leadershipFactor = 2;

	// Methods

	protected override void Apply(FieldTile target)
	{
		// Integer halving with a floor of 1: 7 hit points gives 3, and 1 hit point gives 1.
		int damageValue = Mathf.Max(1, target.creature.totalHitPoints / 2);
		target.creature.TakeRawDamage(owner, this, damageValue, true, true, animationSequence, customIndicator);
		base.Apply(target);
	}

	public override Fix64 GetAverageDamage(CreatureStack enemy)
	{
		// The estimate is the exact half with no rounding or floor, so 7 hit points reports 3.5
		// while Apply deals 3.
		return ((Fix64)enemy.totalHitPoints) / (Fix64)2;
	}

	public override ActionTargetCheckInfo MarkTarget(FieldTile target, bool retaliation)
	{
		var info = base.MarkTarget(target, retaliation);
		if (info == ActionTargetCheckInfo.Action || info == ActionTargetCheckInfo.MoveAndAction)
		{
			var creature = target.creature ? target.creature.creature : null;
			// Example: owner leadership 5, 10 units and leadershipFactor 2 give a cap of 100; a
			// target with leadership 6 and 20 units scores 120 and is dropped.
			if (creature.metadata.leadership * creature.stack.count >
				owner.creature.metadata.leadership * leadershipFactor * owner.creature.stack.count)
			{
				info = ActionTargetCheckInfo.None;
			}
		}

		return info;
	}

	public override DamageInput GetDamageInput(FieldTile target)
	{
		int damageValue = target.creature ? Mathf.Max(1, target.creature.totalHitPoints / 2) : 0;
		return new DamageInput()
		{
			@type = ActionDamageType.Raw,
			flags = ActionDamageFlags.CriticalNotAllowedFlag | ActionDamageFlags.IgnoreStackCount,
			criticalPercent = 0,
			damageFactor = Fix64.One,
			minValue = damageValue,
			maxValue = damageValue
		};
	}

	public override bool ModifyTileAccent(FieldTile tile, ActionTargetCheckInfo check, ref FieldTileAccent accent)
	{
		var ret = base.ModifyTileAccent(tile, check, ref accent);
		if (ret)
			return ret;

		// Calls base.MarkTarget directly with retaliation false, so the leadership cap below is
		// the only one applied here.
		var info = base.MarkTarget(tile, false);
		var creature = tile.creature;
		if (creature == null || info == ActionTargetCheckInfo.None)
			return false;

		if (creature.creature.metadata.leadership * creature.count >
			owner.creature.metadata.leadership * leadershipFactor * owner.creature.stack.count)
		{
			accent = FieldTileAccent.CantTarget;
			return true;
		}

		return false;
	}

	public override bool ProcessTouch(FieldTile tile)
	{
		var ret = base.ProcessTouch(tile);
		if (ret)
			return ret;

		var info = base.MarkTarget(tile, false);
		var creature = tile.creature;
		if (creature == null || info == ActionTargetCheckInfo.None)
			return false;

		if (creature.creature.metadata.leadership * creature.count >
			owner.creature.metadata.leadership * leadershipFactor * owner.creature.stack.count)
		{
			// The number shown is the cap divided by the target's per-unit leadership, floored: a
			// cap of 100 against leadership 6 shows 16.
			AlertPopup.Create(string.Format(Localization.GetMessage("ActionTargetingBuffPossesedControl.TooMuchFor"),
				Mathf.FloorToInt((float)(owner.creature.metadata.leadership * leadershipFactor * owner.creature.stack.count / creature.creature.metadata.leadership))));
			return true;
		}

		return false;
	}
}
