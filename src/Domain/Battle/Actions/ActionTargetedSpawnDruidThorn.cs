/*
 * Sizes the spawned stack as the owner's count times spawnLeadership divided by the creature's
 * leadership, at least spawnMinCount: for example 8 * 25 / 100 = 2.
 */
using UnityEngine;

public class ActionTargetedSpawnDruidThorn : ActionTargetedSpawn
{
    public ActionTargetedSpawnDruidThorn()
	{
    }

    protected override int GetCount(FieldTile target)
    {
        var count = 0;

        if (this.owner != null)
            count = (this.owner.count * this.spawnLeadership) / this.creature.metadata.leadership;

        return Mathf.Max(this.spawnMinCount, count);
    }
}
