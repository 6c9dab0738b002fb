/*
 * Melee attack that heals its own stack, with resurrection allowed, by factorVampiric times the
 * damage actually dealt. No healing happens if the target has the cantHeal attribute. It then
 * plays an optional heal effect and applies the action's effects.
 */
using UnityEngine;
using LitJson;

using FixMath.NET;
using RalteNex;

public class ActionMeleeVampiricAura: ActionMelee
{
	// Inspector vars

	public float	factorVampiric;
	public GameObject healEffectPrototype;

	// Methods

	protected override void Apply(FieldTile target)
	{
		var creature = target.creature;
		if (!creature || creature.isDead)
			return;

		if (damage.maxValue > 0)
		{
			int damage = target.creature.TakeActionDamage(owner, this, this.damage, Fix64.One, animationSequence);
			if (!creature.GetEffectiveAttributes().custom.Bool("cantHeal"))
			{
                // Example: 30 damage dealt with factorVampiric 0.5 heals Round(15) = 15.
                owner.TakeHealing(null, this, (int)Fix64.Round((Fix64)damage *factorVampiric.ToFix64()),
                    CreatureStackHealing.Resurrect, animationSequence);
				if(healEffectPrototype!= null)
				{
					Transform t = owner.tile.transform;
					Vector3 position = t.position;
					position.z = targetTile.field.GetZForY(position.y) - 5;
					GameObject go = GameObject.Instantiate(healEffectPrototype, position,Quaternion.identity);
					// The effect is parented to the owner's tile transform, with z taken from the
					// field for that y and offset by 5.
					go.transform.parent = t;

					animationSequence.Play(go.GetComponent<AnimationBase>(), owner, targetTile);
				}
			}
		}

		if (effects != null && effects.Length > 0)
		{
			foreach (var effect in effects)
			{
				if (creature && !creature.isDead)
					effect.Apply(player, creature, owner != null ? owner.count : 1, animationSequence);
			}
		}
	}
}
