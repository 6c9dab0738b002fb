/*
 * Buff targeting for taking control of a creature stack. The target must be at most maxLevel and
 * pass every incoming-effect check of its current effects. Its count times per-creature leadership
 * must also not exceed leadershipUnit times the owner's stack count. ProcessTouch and
 * ModifyTileAccent repeat these limits after the base check, to show a popup or a cannot-target
 * accent for a target that fails them.
 */
using RalteNex;
using UnityEngine;
using BravelandOnline;
using LitJson;

public class ActionTargetingBuffPossesedControl : ActionTargetingBuff
{
	public int
        maxLevel;

	public int
        leadershipUnit;

    public CreatureStackEffectBuilder
        effect;

	public ActionTargetingBuffPossesedControl ()
    {
    }

	public override ActionTargetCheckInfo
	CheckTarget (FieldTile target)
	{
		var info = base.CheckTarget (target);

		// A maxLevel of 0 or less turns off the effect, level and leadership limits in this check.
		if (maxLevel <= 0)
			return info;

		var cr = target.creature;

        if (cr && cr.hasEffects)
        {
            for (var i = 0; i < cr.effects.Count; i++)
            {
                if (cr.effects[i].CheckIncomingEffect(effect) != ActionFilterTargetReason.None)
                    return ActionTargetCheckInfo.None;
            }
        }

		// With leadershipUnit 10 and an owner count of 5, the budget is 50. Then 8 creatures with
		// leadership 6 (48) pass, and 9 (54) fail.
		if (!cr || cr.creature.metadata.level <= maxLevel && leadershipUnit * owner.creature.stack.count >= cr.count * cr.creature.metadata.leadership)
			return info;

		return ActionTargetCheckInfo.None;
	}

	public override bool
	ProcessTouch (FieldTile tile)
	{
		if (base.ProcessTouch (tile))
			return true;

		var checkInfo = base.CheckTarget (tile);
		var targetCrea = tile.creature;

		if (targetCrea == null || checkInfo == 0)
			return false;

		// The level message needs a positive maxLevel, but the leadership test after it runs
		// regardless.
		if (maxLevel > 0 && targetCrea.creature.metadata.level > maxLevel) {
			AlertPopup.Create (string.Format (Localization.GetMessage ("ActionTargetingBuffPossesedControl.ActionOnlyFor"), maxLevel));

			return true;
		} else if (leadershipUnit * owner.creature.stack.count < targetCrea.count * targetCrea.creature.metadata.leadership) {
			// The popup shows how many target creatures fit. A budget of 50 with leadership 6
			// gives 8.
			AlertPopup.Create (string.Format (
				Localization.GetMessage ("ActionTargetingBuffPossesedControl.TooMuchFor"),
				Mathf.FloorToInt (leadershipUnit * owner.creature.stack.count / targetCrea.creature.metadata.leadership)));

			return true;
		}

		return false;
	}

	public override bool
	ModifyTileAccent (FieldTile tile, ActionTargetCheckInfo check, ref FieldTileAccent accent)
	{
		// ActionTargetingBuff.ModifyTileAccent calls the virtual CheckTarget, so a target that
		// fails this class's limits skips the immunity accent and falls through to the tests
		// below.
		if (base.ModifyTileAccent (tile, check, ref accent))
			return true;

		var checkInfo = base.CheckTarget (tile);
		var targetCrea = tile.creature;

		if (targetCrea == null || checkInfo == 0)
			return false;

		if (maxLevel > 0 && targetCrea.creature.metadata.level > maxLevel) {
			accent = FieldTileAccent.CantTarget;

			return true;
		} else if (leadershipUnit * owner.creature.stack.count < targetCrea.count * targetCrea.creature.metadata.leadership) {
			accent = FieldTileAccent.CantTarget;

			return true;
		}

		return false;
	}
}
