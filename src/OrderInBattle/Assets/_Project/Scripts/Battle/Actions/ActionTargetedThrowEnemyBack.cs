/*
 * Damages the creature on the target tile and pushes it one tile further, in the direction from
 * the owner to the target. Apply stores that direction index and starts MoveOnDamage, which does
 * its work in order. It deals the damage and then applies each effect. It slides the creature over
 * 0.25 s and attaches it to the landing tile. Finally it runs every Activatable placeable there
 * one after another. The action neither retaliates nor provokes retaliation.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using RalteNex;

public class ActionTargetedThrowEnemyBack : TargetedCreatureAction
{
	public ActionDamage damage;
	public ActionEffect[] effects;

	/// <summary>
	/// -1 means the target offset matched no known direction, and Apply then does nothing.
	/// </summary>
	private int _direction = -1;

	public override DamageInput GetDamageInput(FieldTile target)
	{
		return damage.CreateDamageInput(FixMath.NET.Fix64.One);
	}
	
	public override bool CanProvokeRetaliation(CreatureStack retaliator)
	{
		return false;
	}
	
	public override bool CanRetaliate()
	{
		return false;
	}
	
	protected override void Apply(FieldTile target)
	{
		_direction = GetDirection(target);
		if (_direction == -1)
			return;
		
		if (damage.maxValue > 0 && target.creature)
			StartCoroutine(MoveOnDamage(target));
	}
	
	/// <summary>
	/// Returns the index of the DirectionsExtended group that contains the owner-to-target offset.
	/// MoveOnDamage uses that same index into Utilities.Directions for the push.
	/// </summary>
	int GetDirection(FieldTile target)
	{
		int x = target.tileX - owner.tile.tileX;
		int y = target.tileY - owner.tile.tileY;
		
		for (int d = 0; d < Utilities.DirectionsExtended.Count; d++)
			for (int i = 0; i < Utilities.DirectionsExtended[d].Length; i++)
			{
				var dir = Utilities.DirectionsExtended[d][i];
				
				if (x == dir.x && y == dir.y)
					return d;
			}
		
		return -1;
	}

	private IEnumerator MoveOnDamage(FieldTile from)
	{
		var creature = from.creature;
		from.creature.TakeActionDamage(owner, this, damage, FixMath.NET.Fix64.One, animationSequence);

		// A creature killed by the hit gets no effects and no push.
		if (creature.isDead)
			yield break;

		var stack = from.creature;
		if (effects != null && effects.Length > 0)
		{
			foreach (var e in effects)
				if (stack && !stack.isDead)
					e.Apply(player, stack, owner != null ? owner.count : 1, animationSequence);
		}
		
		Vector3 startPos = from.transform.position;
		FieldTile to = from.field.GetTileAtIndex(from.tileX + Utilities.Directions[_direction].x, 
			from.tileY + Utilities.Directions[_direction].y);
		// With no tile beyond, or an occupied one, the creature slides to its own tile and is
		// reattached there.
		if (!to || !to.IsFreeForCreature(creature.creature))
			to = from;

		Vector3 finishPos = to.transform.position;
		const float time = 0.25f;
		// t/time stays below 1 inside the loop, so the final SetPosition snaps the creature
		// exactly onto the landing tile.
		for (float t = 0; t < time; t += Time.deltaTime)
		{
			yield return null;
			Vector3 pos = Vector3.Lerp(startPos, finishPos, t / time);
			from.creature.SetPosition(pos);
		}
		
		creature.SetPosition(to.transform.position);
		to.AttachStack(from.creature);
		BattleScene.current.AddAnimateTileActionsAction(from.creature);

		if (to.placeables == null)
			yield break;
		// Each Activatable's enumerator is run to its end, then its own sequence is awaited and
		// released before the next placeable is handled.
		for (int i = 0; i < to.placeables.Count; i++)
		{
			var placeable = to.placeables[i];
			
			Activatable resp = placeable as Activatable;
			if (resp != null)
			{
				AnimationSequence ans = AnimationSequence.Acquire();
				var e = resp.Activate(ans, creature);
				if (e != null)
					while (e.MoveNext())
						yield return e.Current;
				while (!ans.CheckFinished())
					yield return null;
				ans.Release();
			}
		}
		yield break;
	}
}
