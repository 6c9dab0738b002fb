/*
 * Heals one stack back to its full effective hit points after the base buff is applied. It then
 * optionally spawns a heal effect on the target tile and plays it on the action's animation
 * sequence.
 */
using UnityEngine;

public class ActionBuffHealOneStack : ActionBuff
{
	public GameObject healEffectPrototype;

	protected override void Apply(FieldTile target)
	{
		base.Apply(target);

		if (target.creature == null)
		{
			return;
		}

		CreatureAttributes eff = target.creature.GetEffectiveAttributes();
		// For example, max 50 and current 35 gives 15 healed. A full stack gives 0, so nothing is
		// healed or shown.
		int missingHitPoints = eff.maxHitPoints - target.creature.hitPoints;

		if (missingHitPoints > 0)
		{
			target.creature.TakeHealing(null, this, missingHitPoints, CreatureStackHealing.HitPointsOnly, animationSequence);

			if (healEffectPrototype != null)
			{
				Transform tr = targetTile.transform;
				Vector3 pos = tr.position;
				// The effect's depth comes from the field's Z for the tile's Y, offset by 5.
				pos.z = targetTile.field.GetZForY(pos.y) - 5;
				GameObject effect = (GameObject)GameObject.Instantiate(healEffectPrototype, pos, Quaternion.identity);
				effect.transform.parent = tr;

				animationSequence.Play(effect.GetComponent<AnimationBase>(), owner, targetTile);
			}
		}
	}
}
