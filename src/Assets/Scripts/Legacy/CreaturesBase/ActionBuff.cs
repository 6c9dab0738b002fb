/*
 * A single-target buff: Apply can deal ActionDamage, then adds the built stack effect through the
 * battle scene and applies a second ActionEffect, all queued on animationSequence. The static
 * GetDistanceToAct finds reachability with two breadth-first passes over the hex field. When
 * canApplySoaring is false, creatures with the custom "soaring" attribute are rejected in three
 * places: MarkTarget returns None, ModifyTileAccent shows CantTarget, and ProcessTouch shows a
 * popup and consumes the touch. StartWaitingState draws a range perimeter only for bounded ranges.
 */
using FixMath.NET;
using LitJson;
using RalteNex;

public class ActionBuff : LegacyCreatureAction
{
	public ActionDamage damage;
	public CreatureStackEffectBuilder effect;
	public ActionEffect effect2;
	public bool canApplySoaring = true;

	public override bool CanRetaliate()
	{
		return false;
	}

	public override bool CanProvokeRetaliation(CreatureStack retaliator)
	{
		return false;
	}

	protected override void Apply(FieldTile target)
	{
		// Reads targetTile rather than the parameter; without a creature there, nothing happens.
		var creature = targetTile.creature;
		if (creature == null)
		{
			return;
		}
		if (damage.maxValue > 0)
		{
			creature.TakeActionDamage(owner, this, damage, Fix64.One, animationSequence);
		}
		battleScene.AddEffect(effect, player, creature, owner.count, animationSequence);
		effect2.Apply(player, creature, owner.count, animationSequence);
	}

	public override int GetDistanceToAct(FieldTile tile, out FieldTile from)
	{
		return GetDistanceToAct(tile, owner, range, out from);
	}

	public override Fix64 GetAverageDamage(CreatureStack enemy)
	{
		var range = CreatureStack.CalculateDamageData(enemy, owner, this, damage, Fix64.One);
		var damageAvg = (range.minValue + range.maxValue) / (Fix64)2L;
		return (Fix64.One + (Fix64)(long)damage.criticalPercent / (Fix64)100L * (Global.CriticalFactor - Fix64.One)) * damageAvg;
	}

	public override DamageInput GetDamageInput(FieldTile target)
	{
		return damage.CreateDamageInput(Fix64.One);
	}

	/// <summary>
	/// Returns how many steps the owner must move before the target tile is within range, setting
	/// from to the tile to act from. It returns -1 with a null from when no reachable free tile
	/// qualifies, and a range of 0 or less counts as already in range.
	/// </summary>
	public static int GetDistanceToAct(FieldTile tile, CreatureStack owner, int range, out FieldTile from)
	{
		if (range <= 0)
		{
			from = owner != null ? owner.tile : null;
			return 0;
		}
		var scene = SingletonBehaviour<BattleScene>.current;
		var um = scene.AcquireUtilityMap();
		
		// The first pass labels every tile within range of the target, ignoring passability, and
		// encodes distance d as -(d+2): the target gets -2 and its neighbours -3.
		um.map[tile.tileX, tile.tileY].value = -2;
		um.queue.Enqueue(new IntVector2(tile.tileX, tile.tileY));
		while (um.queue.Count > 0)
		{
			var curr = um.queue.Dequeue();
			// cval is the dequeued tile's distance plus one; a value of -3 gives 2.
			var cval = -um.map[curr.x, curr.y].value - 2 + 1;
			for (int i = 0; i < 6; i++)
			{
				var next = curr + Utilities.Directions[i];
				var nt = scene.field.GetTileAtIndex(next);
				if (nt == null)
				{
					continue;
				}
				// Negative values mark tiles already labelled in this pass.
				if (um.map[next.x, next.y].value < 0)
				{
					continue;
				}
				um.map[next.x, next.y].value = -cval - 2;
				// Only tiles closer than range are expanded, so labels stop at distance range:
				// with range 2, tiles at distance 2 are labelled but not expanded.
				if (range >= cval + 1)
				{
					um.queue.Enqueue(next);
				}
			}
		}
		var attTile = owner.tile;
		var minD = um.map[attTile.tileX, attTile.tileY].value;
		int result = -1;
		// A value below -1 means the owner's tile is already in range, so it acts from where it
		// stands.
		if (minD < -1)
		{
			from = attTile;
			result = 0;
		}
		else
		{
			from = null;
			// The second pass starts from the owner and covers passable tiles. It reuses value as
			// a nonnegative step count and marked as the visited flag; the first pass's label is
			// read before it is overwritten.
			um.map[attTile.tileX, attTile.tileY].marked = true;
			um.map[attTile.tileX, attTile.tileY].value = 0;
			um.queue.Enqueue(new IntVector2(attTile.tileX, attTile.tileY));
			while (result == -1 && um.queue.Count > 0)
			{
				var curr = um.queue.Dequeue();
				for (int i = 0; i < 6; i++)
				{
					var next = curr + Utilities.Directions[i];
					var nt = scene.field.GetTileAtIndex(next);
					if (nt == null)
					{
						continue;
					}
					if (um.map[next.x, next.y].marked || !owner.creature.CanPassThroughTile(nt))
					{
						continue;
					}
					minD = um.map[next.x, next.y].value;
					// The first in-range tile the owner can stand on ends the search, and
					// breadth-first order makes its step count the smallest. Example: with range 1
					// and a target three tiles away in a straight line, the result is 2, acting
					// from the tile next to the target.
					if (minD < -1 && nt.IsFreeFor(owner))
					{
						result = um.map[curr.x, curr.y].value + 1;
						from = nt;
						break;
					}
					um.map[next.x, next.y].marked = true;
					um.map[next.x, next.y].value = um.map[curr.x, curr.y].value + 1;
					um.queue.Enqueue(next);
				}
			}
		}
		
		// The utility map goes back to the scene's pool on every path.
		scene.ReleaseUtilityMap(um);
		return result;
	}

	public override ActionTargetCheckInfo MarkTarget(FieldTile target, bool retaliation)
	{
		var r = base.MarkTarget(target, retaliation);
		if (r != ActionTargetCheckInfo.None && !canApplySoaring && target.creature)
		{
			var attrs = target.creature.GetEffectiveAttributes();
			if (attrs.custom.Bool("soaring"))
			{
				return ActionTargetCheckInfo.None;
			}
		}
		return r;
	}

	public override bool ProcessTouch(FieldTile tile)
	{
		var result = base.ProcessTouch(tile);
		if (result)
		{
			return result;
		}
		if (!canApplySoaring && tile.creature)
		{
			var attrs = tile.creature.GetEffectiveAttributes();
			if (attrs.custom.Bool("soaring"))
			{
				AlertPopup.Create(Localization.GetMessage("ActionBuff.CantBuff"));
				return true;
			}
		}
		return result;
	}

	public override bool ModifyTileAccent(FieldTile tile, ActionTargetCheckInfo check, ref FieldTileAccent accent)
	{
		var result = base.ModifyTileAccent(tile, check, ref accent);
		if (result)
		{
			return result;
		}
		if (!canApplySoaring && tile.creature)
		{
			var attrs = tile.creature.GetEffectiveAttributes();
			if (attrs.custom.Bool("soaring"))
			{
				accent = FieldTileAccent.CantTarget;
				return true;
			}
		}
		return result;
	}

	public override void StartWaitingState(WaitingForPlayerActionState state)
	{
		var field = SingletonBehaviour<BattleScene>.current.field;
		// No perimeter is drawn for a range of 0 or less, a range covering both field dimensions,
		// or any minimum range.
		if (range <= 0 || (range >= field.rows && range >= field.columns) || rangeMin > 0)
		{
			return;
		}
		state.BuildPerimeter(owner.tile.index, range);
	}
}
