/*
 * Selects at most two targets: one random qualifying stack, plus the first other qualifying stack
 * of level 1 if there is one. AppliesTo further excludes stacks whose current effects report
 * Immunity to the first configured effect.
 */
using RalteNex;
public class ActionBuffRandomWulfLeader : ActionBuffRandom
{
	/// <summary>
	/// Always 1; the setter discards its value.
	/// </summary>
	public int minTargets
	{
		get
		{
			return 1;
		}
		private set
		{
		}
	}

	/// <summary>
	/// Fixed at 2. The new property hides the inherited field only where code refers to this type;
	/// the inherited field keeps its own value.
	/// </summary>
	public new int maxTargets
	{
		get
		{
			return 2;
		}
		private set
		{
		}
	}

	protected override bool AppliesTo(CreatureStack c)
	{
		bool res = base.AppliesTo(c);

		if (!res)
		{
			return res;
		}

		if (c.hasEffects && effects != null && effects.Length > 0)
		{
			foreach (CreatureStackEffect otherEffect in c.effects)
			{
				// Only Immunity excludes a stack; any other reason from CheckIncomingEffect leaves
				// it eligible.
				ActionFilterTargetReason cur = otherEffect.CheckIncomingEffect(effects[0].effect);
				if (cur == ActionFilterTargetReason.Immunity)
				{
					return false;
				}
			}
		}

		return res;
	}

	protected override void GetTargets(System.Collections.Generic.List<FieldTile> list)
	{
		if (targetSide == ActionTargetSide.None)
        {
            return;
        }

        var aliveCreatures = SingletonBehaviour<BattleScene>.current.aliveCreatures;

        foreach (CreatureStack creature in aliveCreatures)
        {
            if (AppliesTo(creature))
            {
                list.Add(creature.tile);
            }
        }

        if (list.Count == 0)
        {
            return;
        }

        // The first pick is uniform over every qualifying stack, level-1 ones included.
        FieldTile cur = list[SingletonBehaviour<BattleScene>.current.random.Range(0, list.Count)];
        System.Collections.Generic.List<FieldTile> peasants = new System.Collections.Generic.List<FieldTile>();

        // The search stops at the first match, so the list gains at most one entry and the random
        // pick below always takes it.
        for (int i = 0; i < list.Count; ++i)
        {
            if (cur == list[i] || list[i].creature == null)
            {
                continue;
            }
            if (list[i].creature.creature.metadata.level == 1)
            {
                peasants.Add(list[i]);
                break;
            }
        }

        // The result is rebuilt as the random pick followed by the optional level-1 stack.
        list.Clear();

        list.Add(cur);

        if (peasants.Count > 0)
        {
            list.Add(peasants[SingletonBehaviour<BattleScene>.current.random.Range(0, peasants.Count)]);
        }
	}
}
