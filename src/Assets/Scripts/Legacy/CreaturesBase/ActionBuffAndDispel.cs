/*
 * A buff variant whose Apply removes the effects cast on the target creature and plays an optional
 * dispel animation there, instead of adding effects.
 */
using UnityEngine;

public class ActionBuffAndDispel : ActionBuff
{
	public GameObject dispelEffectPrototype;

	private int _order;

	protected override void StartAction(FieldTile target)
	{
		_order = 0;
		base.StartAction(target);
	}

	protected override void Apply(FieldTile target)
	{
		var creature = targetTile.creature;
		if (creature == null)
		{
			return;
		}
		// Dead creatures are left untouched.
		if (!creature || creature.isDead)
		{
			return;
		}
		battleScene.RemoveCastedEffects(creature);
		if (dispelEffectPrototype != null)
		{
			var t = targetTile.transform;
			// create and play animation
			var position = t.position;
			// Depth comes from the field for the tile's y, minus 5. The instance is parented to
			// the tile, and playing it on animationSequence lets the action wait for it.
			position.z = targetTile.field.GetZForY(position.y) - 5;
			var go = (GameObject)Instantiate(dispelEffectPrototype, position, Quaternion.identity);
			go.transform.parent = t;
			animationSequence.Play(go.GetComponent<AnimationBase>(), owner, targetTile);
		}
		_order++;
	}
}
