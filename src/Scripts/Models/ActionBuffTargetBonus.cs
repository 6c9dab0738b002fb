/*
 * Applies effect to ordinary stacks and effect2 to stacks whose creature name matches one of
 * targetTypes. Targeting drops ordinary stacks that effect cannot affect: MarkTarget returns None
 * for them and ModifyTileAccent clears their accent. Matching stacks keep the base result.
 */
using FixMath.NET;
using RalteNex;

public class ActionBuffTargetBonus : ActionBuff
{
	public CreatureMetadata[] targetTypes;
	public int bonusTarget;

	protected override void Apply(FieldTile target)
	{
		// The stack is read from targetTile, and nothing happens when it is empty.
		CreatureStack targetStack = targetTile.creature;

		if (targetStack == null)
        {
            return;
        }

        if (!IsTargetBonus(targetStack))
        {
            // Ordinary stacks receive effect through the battle scene, scaled by the owner's
            // count.
            SingletonBehaviour<BattleScene>.current.AddEffect(effect, player, targetStack, owner.count, animationSequence);
        }
        else
        {
            effect2.Apply(player, targetStack, owner.count, animationSequence);
        }
	}

	public override bool ModifyTileAccent(FieldTile tile, ActionTargetCheckInfo check, ref FieldTileAccent accent)
	{
		bool result = base.ModifyTileAccent(tile, check, ref accent);

		if (result)
		{
			return result;
		}

		if (tile.creature)
		{
			if (!IsTargetBonus(tile.creature))
			{
				if (!effect.CanAffect(tile.creature))
				{
					accent = FieldTileAccent.None;

					return true;
				}
			}
		}

		return result;
	}

	public override ActionTargetCheckInfo MarkTarget(FieldTile target, bool retaliation)
	{
		ActionTargetCheckInfo res = base.MarkTarget(target, retaliation);

		if (target.creature)
		{
			if (!IsTargetBonus(target.creature))
			{
				if (!effect.CanAffect(target.creature))
				{
					res = ActionTargetCheckInfo.None;
				}
			}
		}

		return res;
	}

	private bool IsTargetBonus(CreatureStack target)
	{
		// Compares creature names, so any stack of a listed creature counts, whatever its other
		// metadata.
		for (int i = 0; i < targetTypes.Length; i++)
		{
			if (targetTypes[i].creature.name == target.creature.name)
			{
				return true;
			}
		}

		return false;
	}
}
