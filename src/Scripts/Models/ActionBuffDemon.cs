/*
 * Applies a buff that can deal damage and apply effects, but only to creature stacks whose faction
 * equals faction and whose level lies from minLevel to maxLevel inclusive. MarkTarget removes
 * other stacks from the target set and ModifyTileAccent clears their highlight, so both must keep
 * the same filter.
 */
using FixMath.NET;
using UnityEngine;

public class ActionBuffDemon : ActionBuff
{
	public CreatureFaction faction;
	public int minLevel;
	public int maxLevel;
	public ActionEffect[] effects;

	protected override void Apply(FieldTile target)
	{
		if (target == null || target.creature == null) return;

		// Damage runs only when the configured maximum is positive, at a multiplier of one. Each
		// effect then follows, scaled by the owner's stack count, or by 1 when there is no owner.
		if (damage.maxValue > 0)
		{
			target.creature.TakeActionDamage(owner, this, damage, Fix64.One, animationSequence);
		}

		if (effects != null && effects.Length > 0)
		{
			foreach (ActionEffect effect in effects)
			{
				effect.Apply(player, target.creature, owner != null ? owner.count : 1, animationSequence);
			}
		}
	}

	public override bool ModifyTileAccent(FieldTile tile, ActionTargetCheckInfo check, ref FieldTileAccent accent)
	{
		// If the base already set the accent, its decision stands. Otherwise a stack outside the
		// faction or level window gets no accent; for example, level 5 fails when maxLevel is 4.
		bool result = base.ModifyTileAccent(tile, check, ref accent);

		if (result)
		{
			return result;
		}

		if (tile.creature)
		{
			CreatureMetadata metadata = tile.creature.creature.metadata;

			if (metadata.level < minLevel || metadata.level > maxLevel || metadata.faction != faction)
			{
				accent = FieldTileAccent.None;

				return true;
			}
		}

		return result;
	}

	public override ActionTargetCheckInfo MarkTarget(FieldTile target, bool retaliation)
	{
		ActionTargetCheckInfo result = base.MarkTarget(target, retaliation);

		// An empty tile keeps the base result; only occupied tiles are filtered.
		if (target.creature)
		{
			CreatureMetadata metadata = target.creature.creature.metadata;

			if (metadata.level < minLevel || metadata.level > maxLevel || metadata.faction != faction)
			{
				result = ActionTargetCheckInfo.None;
			}
		}

		return result;
	}
}
