/*
 * Buff targeting that caps the total leadership of the target stack by spell level. Configure
 * picks a level entry and sets maxLeadership from it and the player's level. Until then, or when
 * the result is 0 or less, CheckTarget applies no cap. The accent and touch handlers report a
 * stack over the cap or an immune creature.
 */
using RalteNex;
using UnityEngine;
using BravelandOnline;
using LitJson;

public class ActionTargetingBuffLeadership : ActionTargetingBuff, ISpellComponent
{
	public SpellLevelDamageValue[] levels;

	int maxLeadership;

	public ActionTargetingBuffLeadership ()
    {
    }

	public void
	Configure (int level, BattlePlayerBase player)
	{
		if (levels != null && levels.Length > 0) {
			// Levels outside the table are clamped. Level 5 with three entries uses the last one.
			level = Mathf.Clamp (level, 0, levels.Length - 1);

			// With baseValue 100, perLevelValue 10 and player level 4, the cap is 140.
			maxLeadership = levels [level].baseValue + levels [level].perLevelValue * player.level;
		}
	}

	public override ActionTargetCheckInfo
	CheckTarget (FieldTile target)
	{
		var info = base.CheckTarget (target);

		if (maxLeadership <= 0)
			return info;

		var cr = target.creature;

		// Against a cap of 140, 20 creatures with leadership 6 (120) pass, and 24 (144) fail.
		if (!cr || cr.creature.metadata.leadership * cr.count <= maxLeadership)
			return info;

		return ActionTargetCheckInfo.None;
	}

	public override bool
	ModifyTileAccent (FieldTile tile, ActionTargetCheckInfo check, ref FieldTileAccent accent)
	{
		if (base.ModifyTileAccent (tile, check, ref accent))
			return true;

		var checkInfo = base.CheckTarget (tile);
		var targetCrea = tile.creature;

		if (targetCrea == null || checkInfo == 0)
			return false;

		if (targetCrea.creature.metadata.leadership * targetCrea.count > maxLeadership) {
			accent = FieldTileAccent.CantTarget;

			return true;
		}

		if (action != null && action.FilterTarget (tile) == ActionFilterTargetReason.Immunity) {
			accent = FieldTileAccent.CantTarget;

			return true;
		}

		return false;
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

		if (action != null && action.FilterTarget (tile) == ActionFilterTargetReason.Immunity) {
			AlertPopup.Create (Localization.GetMessage ("ActionTargetingBuff.SpellResistance"));

			return true;
		}

		if (targetCrea.creature.metadata.leadership * targetCrea.count > maxLeadership) {
			// The popup shows how many creatures the cap allows. A cap of 140 with leadership 6
			// gives 23.
			AlertPopup.Create (string.Format (Localization.GetMessage ("ActionTargetingBuffLeadership.TooMuchForSpell"), Mathf.FloorToInt (maxLeadership / targetCrea.creature.metadata.leadership)));

			return true;
		}

		return false;
	}
}
