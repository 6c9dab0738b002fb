/*
 * Raises the top dead stack on the target tile as a fresh stack of the same creature, turns it to
 * face the way its player looks and hides the corpse.
 */
using BravelandOnline.Core;
using UnityEngine;

public class ActionTargetedRaiseMajor : ActionTargetedSpawnBase
{
	public int defaultSpawnLeadership = 70;
	public int specialSpawnLeadership = 140;
	public ActionTargetedRaiseMajor()
	{
	}

	protected override void OnSuccess(FieldTile target)
	{
		this._stack.creature.Look(this.owner.player.lookLeft);

		CreatureStack deadCreatureStack = target.GetTopDeadCreature();
		if (deadCreatureStack)
		{
			deadCreatureStack.creature.MakeInvisible(true);
		}
	}

	/// <summary>
	/// The count is the owner's count times a leadership budget, divided by the dead creature's
	/// leadership. It is at least 1 and at most the dead stack's start count, and creatures in the
	/// "wulfs" group use the larger budget. Example: 3 * 70 / 30 = 7, capped at a start count of 5.
	/// Without an owner the count stays 0, so nothing spawns.
	/// </summary>
	protected override int GetCount(FieldTile target)
	{
		var creature = this.GetCreature(target);
		int count = 0;
		if (this.owner != null)
		{
			count = Mathf.Max(1, this.owner.count * (Tables.CreatureGroups["wulfs"].Contains(creature.metadata.className) ? this.specialSpawnLeadership : this.defaultSpawnLeadership) / creature.metadata.leadership);
			count = Mathf.Min(target.GetTopDeadCreature().startCount, count);
		}

		return count;
	}

	protected override Creature GetCreature(FieldTile target)
	{
		// Expects a dead stack on the tile.
		var deadCreatureStack = target.GetTopDeadCreature();
		var deadMetadata = CreatureMetadata.Find(deadCreatureStack.creature.metadata.className);
		return deadMetadata.creature;
	}
}
