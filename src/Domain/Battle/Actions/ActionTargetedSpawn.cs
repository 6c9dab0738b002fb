/*
 * Spawns a fixed creature type through the spawn flow of its base class, with the count taken from
 * one of several settings based on the owner or on flat values.
 */
using UnityEngine;

public class ActionTargetedSpawn : ActionTargetedSpawnBase
{
    public int    spawnCountPercent;
    public int    spawnLeadershipPercent;
    public int    spawnLeadership;
    public int    spawnCount;
    public int    spawnMinCount = 0;
    public Creature creature;

    public ActionTargetedSpawn()
    {
    }

    public override bool IsAvailable()
    {
        // GetCount here ignores its tile argument, so null is passed.
        return base.IsAvailable() && GetCount(null) > 0;
    }

    protected override void OnSuccess(FieldTile target)
    {
    }

    /// <summary>
    /// The first positive rule wins: percent of the start count, percent of leadership, a flat
    /// leadership budget, then a flat count. For example, owner leadership 40, count 10, 50 percent
    /// and summoned leadership 100 give 2.
    /// </summary>
    protected override int GetCount(FieldTile target)
    {
        int count = 0;
        if (this.owner != null)
        {
            if (this.spawnCountPercent > 0)
                count = (this.owner.startCount * this.spawnCountPercent) / 100;
            else if (this.spawnLeadershipPercent > 0)
                count = (this.owner.creature.metadata.leadership * this.owner.count *
                         this.spawnLeadershipPercent) /
                        (this.creature.metadata.leadership * 100);
        }

        if (count <= 0 && this.spawnLeadership > 0)
            count = this.spawnLeadership / this.creature.metadata.leadership;

        if (count <= 0 && this.spawnCount > 0)
            count = this.spawnCount;

        // With spawnMinCount above 0, the action stays available even when every rule gives 0.
        return Mathf.Max(this.spawnMinCount, count);
    }

    protected override Creature GetCreature(FieldTile target)
    {
        return this.creature;
    }
}
