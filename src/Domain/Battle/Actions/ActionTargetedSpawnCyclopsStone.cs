/// <summary>
/// After spawning, if the new creature is a CyclopsStone with an ActionWave, multiplies that wave's
/// minimum and maximum damage by the owner's count: 5-8 with 4 owners becomes 20-32.
/// </summary>
public class ActionTargetedSpawnCyclopsStone : ActionTargetedSpawn
{
	public ActionTargetedSpawnCyclopsStone()
	{
	}

	protected override void OnSuccess(FieldTile target)
	{
		base.OnSuccess(target);

		var creature = this._stack.creature;

		if (creature.metadata.className != "CyclopsStone")
		{
			return;
		}

		var actionWave = creature.GetComponentInChildren<ActionWave>();

		if (actionWave == null)
		{
			return;
		}

		actionWave.damage.minValue *= this.owner.count;
		actionWave.damage.maxValue *= this.owner.count;
	}
}
