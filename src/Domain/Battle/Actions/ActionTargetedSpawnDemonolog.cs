/*
 * Picks one creature type at random by weight during initialization, together with the targeting
 * at the same index, and sizes the spawned stack from the owner's count.
 */
using UnityEngine;

public class ActionTargetedSpawnDemonolog : ActionTargetedSpawn
{
    public ActionTargetingBase[] targetingsRandom;
    public Creature[] creatureRandom;
    public int[] creatureRandomWidth;

    public ActionTargetedSpawnDemonolog()
	{
    }

	public override void Initialize()
	{
        // The pick must come before base.Initialize and targeting.Initialize so that both use the
        // chosen targeting.
        GetTargets();
        base.Initialize();
        this.targeting.Initialize(this);
    }

    /// <summary>
    /// A weighted pick over arrays that share their indexes, made once; a preset targeting skips
    /// it. Example: weights 1 and 3 give a total of 4. A roll of 2 is not below 1, so it drops to
    /// 1, which is below 3, so index 1 is chosen.
    /// </summary>
    protected void GetTargets()
    {
        if (this.targeting != null)
            return;
        int totalWidth = 0;
        for (int i = 0; i < this.creatureRandomWidth.Length; i++)
            totalWidth += this.creatureRandomWidth[i];

        int focus = BattleScene.current.random.Range(0, totalWidth);

        int targeting = 0;
        for (int i = 0; i < this.creatureRandomWidth.Length; i++)
        {
            if (focus < this.creatureRandomWidth[i])
            {
                targeting = i;
                break;
            }
            focus -= this.creatureRandomWidth[i];
        }

        this.targeting = this.targetingsRandom[targeting];
        this.creature = this.creatureRandom[targeting];
    }

    protected override int GetCount(FieldTile target)
    {
        int count = 0;
        // For example 6 * 50 / 100 = 3, raised to spawnMinCount if that is higher.
        if (this.owner != null)
            count = (this.owner.count * this.spawnLeadership) / this.creature.metadata.leadership;

        return Mathf.Max(this.spawnMinCount, count);
    }
}
