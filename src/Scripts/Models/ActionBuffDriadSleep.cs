/*
 * Restricts a buff to stacks that its effect can affect and that carry no effect rejecting it.
 * MarkTarget drops such stacks, ModifyTileAccent marks them CantTarget, and ProcessTouch shows a
 * spell resistance alert when one is touched. The accent and touch paths call base.MarkTarget
 * rather than this override, so they start from the unfiltered base result.
 */
using RalteNex;
using UnityEngine;

public class ActionBuffDriadSleep : ActionBuff
{
	public override ActionTargetCheckInfo MarkTarget(FieldTile target, bool retaliation)
	{
		ActionTargetCheckInfo res = base.MarkTarget(target, retaliation);

		// Only tiles the base would act on are narrowed further; every other result passes through
		// unchanged.
		if (res == ActionTargetCheckInfo.Action)
		{
			CreatureStack stack = target.creature;

			if (stack == null)
			{
				return ActionTargetCheckInfo.None;
			}

			if (effect != null && !effect.CanAffect(stack))
			{
				res = ActionTargetCheckInfo.None;
			}

			if (stack.hasEffects)
			{
				// Every present effect is asked, and any non-None reason blocks the target.
				for (int i = 0; i < stack.effects.Count; i++)
				{
					if (stack.effects[i].CheckIncomingEffect(effect) != ActionFilterTargetReason.None)
					{
						res = ActionTargetCheckInfo.None;
					}
				}
			}
		}

		return res;
	}

	public override bool ModifyTileAccent(FieldTile tile, ActionTargetCheckInfo check, ref FieldTileAccent accent)
	{
		bool res = base.ModifyTileAccent(tile, check, ref accent);

		if (res)
		{
			return res;
		}

		// Recomputes the base target check with retaliation false. A None result or an empty tile
		// leaves the accent untouched and returns false.
		ActionTargetCheckInfo cur = base.MarkTarget(tile, false);
		CreatureStack stack = tile.creature;

		if (stack == null || cur == ActionTargetCheckInfo.None)
		{
			return false;
		}

		if (effect != null && !effect.CanAffect(stack))
		{
			accent = FieldTileAccent.CantTarget;

			return true;
		}

		if (stack.hasEffects)
		{
			for (int i = 0; i < stack.effects.Count; i++)
			{
				if (stack.effects[i].CheckIncomingEffect(effect) != ActionFilterTargetReason.None)
				{
					accent = FieldTileAccent.CantTarget;

					return true;
				}
			}
		}

		return false;
	}

	public override bool ProcessTouch(FieldTile tile)
	{
		bool res = base.ProcessTouch(tile);

		if (res)
		{
			return res;
		}

		// Unlike ModifyTileAccent, only rejecting effects trigger a response here. When one does,
		// the alert is shown and true is returned, the same value given when the base handled the
		// touch.
		ActionTargetCheckInfo cur = base.MarkTarget(tile, false);
		CreatureStack stack = tile.creature;

		if (stack == null || cur == ActionTargetCheckInfo.None)
		{
			return false;
		}

		if (stack.hasEffects)
		{
			for (int i = 0; i < stack.effects.Count; i++)
			{
				if (stack.effects[i].CheckIncomingEffect(effect) != ActionFilterTargetReason.None)
				{
					AlertPopup.Create(Localization.GetMessage("ActionTargetingBuff.SpellResistance"));

					return true;
				}
			}
		}

		return false;
	}
}
