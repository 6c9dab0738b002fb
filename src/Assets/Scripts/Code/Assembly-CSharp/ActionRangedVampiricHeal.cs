/*
 * Heals the owner by a share of the damage dealt. Apply damages a living target. Unless the
 * target's custom attributes set cantHeal, it then heals the owner by the damage times
 * factorVampiric and plays a heal effect on the owner's tile. Effects are applied last.
 */
using FixMath.NET;
using LitJson;
using System;
using UnityEngine;
using RalteNex;

public class ActionRangedVampiricHeal : ActionRanged
{
	public float factorVampiric;

	public GameObject healEffectPrototype;

	protected override void Apply(FieldTile target)
	{
		CreatureStack creature = target.creature;
		if (!creature || creature.isDead)
		{
			return;
		}
		if (this.damage.maxValue > 0)
		{
			int num = target.creature.TakeActionDamage(this.owner, this, this.damage, Fix64.One, this.animationSequence);
			if (!((JValue)creature.GetEffectiveAttributes().custom).Bool("cantHeal"))
			{
				// The heal is the rounded damage × factorVampiric, passed with
				// CreatureStackHealing.Resurrect; for example, 40 damage at 0.5 heals 20.
				this.owner.TakeHealing(null, this, (int)(long)Fix64.Round((Fix64)(long)num * Utilities.ToFix64(this.factorVampiric)), CreatureStackHealing.Resurrect, this.animationSequence);
				if (this.healEffectPrototype != null)
				{
					Transform transform = this.owner.tile.transform;
					Vector3 position = transform.position;
					// The effect is placed at the owner's tile, with z taken from the field's
					// value for that y minus 5, and is parented to the tile.
					position.z = this.targetTile.field.GetZForY(position.y) - 5f;
					GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(this.healEffectPrototype, position, Quaternion.identity);
					gameObject.transform.parent = transform;
					this.animationSequence.Play(gameObject.GetComponent<AnimationBase>(), this.owner, this.targetTile);
				}
			}
		}
		if (this.effects != null && this.effects.Length > 0)
		{
			foreach (ActionEffect effect in this.effects)
			{
				// Checked on each iteration, so the remaining effects are skipped once the target
				// dies.
				if (creature && !creature.isDead)
				{
					CreatureActionExtensions.Apply(effect, this.player, creature, (!(this.owner != null)) ? 1 : this.owner.count, this.animationSequence);
				}
			}
		}
	}
}
