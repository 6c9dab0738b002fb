/*
 * A buff that damages its own target by a capped amount before applying effect2 and the built
 * effect; GetDamage caps that amount so the target never reaches zero.
 */
using UnityEngine;
using FixMath.NET;
using RalteNex;

public class ActionBuffBackfire : ActionBuff
{
	public float hpDamageFactor;
	public int damagePerUnit;

	protected override void Apply(FieldTile target)
	{
		var creature = targetTile.creature;
		if (creature == null)
		{
			return;
		}
		// PreAnimate runs before the raw damage, and the data it returns is applied afterwards.
		var data = effect2.PreAnimate(creature, animationSequence);
		var dmg = GetDamage(creature);
		if (dmg > 0)
		{
			creature.TakeRawDamage(owner, this, dmg, false, false, animationSequence, null);
		}
		data.Apply(player, creature, owner.count, animationSequence);
		battleScene.AddEffect(effect, player, creature, owner.count, animationSequence);
	}

	/// <summary>
	/// With damagePerUnit above 0, damage is damagePerUnit × count capped at totalHitPoints - 1:
	/// count 5 at 10 each with 40 total gives 39. Otherwise hpDamageFactor × effective maxHitPoints
	/// is floored and capped at hitPoints - 1: 0.5 of 30 is 15, capped to 9 at 10 hit points.
	/// </summary>
	public int GetDamage(CreatureStack c)
	{
		if (damagePerUnit <= 0)
		{
			return Mathf.Min(c.hitPoints - 1, (int)Fix64.Floor(hpDamageFactor.ToFix64() * (Fix64)(long)c.GetEffectiveAttributes().maxHitPoints));
		}
		return Mathf.Min(c.totalHitPoints - 1, damagePerUnit * c.count);
	}
}
