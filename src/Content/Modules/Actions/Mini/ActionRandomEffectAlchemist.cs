/*
 * Random-effect action that first heals the target by value in the configured mode, then applies
 * the rolled item and plays an optional heal effect on the target tile.
 */
using UnityEngine;
using LitJson;

public class ActionRandomEffectAlchemist: ActionRandomEffect
{
	public int						value;
	public CreatureStackHealing		mode;
	public GameObject				healEffectPrototype;

	protected override void Apply(FieldTile target)
	{
		var creature = targetTile.creature;
		if (creature == null)
			return;
		if (_currentItem >= items.Length)
			return;

		creature.TakeHealing(owner, this, value, mode, animationSequence);
		items[_currentItem].ApplyUnconditionally(player, creature, owner.count, animationSequence);

		if (healEffectPrototype != null)
		{
			Transform t = targetTile.transform;
			Vector3 position = t.position;
			position.z = targetTile.field.GetZForY(position.y) - 5;
			GameObject go = GameObject.Instantiate(healEffectPrototype, position,Quaternion.identity);
			go.transform.parent = t;

			animationSequence.Play(go.GetComponent<AnimationBase>(), owner, targetTile);
		}
	}

	public override HealingInput GetHealingValue(FieldTile target)
	{
		return new HealingInput()
		{
			value = value,
			mode = mode
		};
	}
}
