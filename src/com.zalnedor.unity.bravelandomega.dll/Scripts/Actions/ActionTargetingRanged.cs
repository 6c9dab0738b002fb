/*
 * Targeting for ranged attacks and spells. It checks a tile against min and max range, the target
 * kind and ally or enemy status, and works out how far the owner must walk to reach a spot it can
 * act from. UpdateState sets whether an enemy is adjacent, and that flag switches behaviour by
 * proximity mode: no targets, adjacent targets only, or ActionHalf.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using RalteNex;

public class ActionTargetingRanged : ActionTargetingBase
{
	public int range = -1;
	public ActionTargetType targetType;
	public int rangeMin;
	public int rangeAccurate;
	public ActionRangedProximity proximity;
	public bool reduceMeleeDamage = true;
	/// <summary>
	/// Set by UpdateState. It is true when any tile enumerated from the owner's tile holds a
	/// creature of another player.
	/// </summary>
	bool _inProximity;

	public bool inProximity { get { return _inProximity; } }

	public override ActionTargetType GetTargetType()
	{
		return targetType;
	}

	public override void UpdateState()
	{
		_inProximity = false;
		if (owner != null)
		{
			foreach (var t in owner.tile)
			{
				if (t.creature != null && t.creature.player != owner.player)
				{
					_inProximity = true;
					break;
				}
			}
		}
	}
	
	public override int GetDistanceToAct(FieldTile tile, out FieldTile from)
	{
		if (owner == null)
			{
				from = null;
				return -1;
			}
		
		// Range is limited when range is non-negative or rangeMin is set. With neither, and with
		// proximity 0, the owner acts from where it stands.
		bool checkRange = range >= 0 || rangeMin > 0;

		if (!checkRange && proximity == 0) 
		{
			from = owner.tile;
			return 0;	
		}

		int dist = GetRangedDistance(tile, checkRange, out from);
		// An owner with zero effective speed cannot walk, so a positive walking distance becomes
		// -1. In Melee mode, an unreachable ranged spot then falls back to walking next to the
		// target.
		if(dist > 0) {
			if(owner != null && owner.GetEffectiveAttributes().effectiveSpeed == 0) {
				dist = -1;
			}
		}

		if (dist == -1 && proximity == ActionRangedProximity.Melee)
			dist = GetMeleeDistance(tile, out from);

		return dist;
	}

	public override IEnumerable<ActionTarget> EnumerateCreatureTargets()
	{
		// With an enemy adjacent, Disallowed yields no targets, and Melee lists only adjacent
		// creatures at distance 0.
		if (inProximity && proximity == ActionRangedProximity.Disallowed)
			return new ActionTarget[0];
		
		if (inProximity && proximity == ActionRangedProximity.Melee)
			return EnumerateProximityCreatureTargets();

		return base.EnumerateCreatureTargets();
	}
	
	public override ActionTargetCheckInfo CheckTarget(FieldTile target)
	{
		if (_inProximity && proximity == ActionRangedProximity.Disallowed)
			return ActionTargetCheckInfo.None;

		if (_inProximity && proximity == ActionRangedProximity.Melee)
		{
			// In Melee mode with an enemy adjacent, only tiles whose offset from the owner equals
			// one of the six hex directions pass.
			var dir = new RalteNex.IntVector2(target.tileX - owner.tile.tileX, target.tileY - owner.tile.tileY);
			bool proximityTarget = false;
			for (int i = 0; i < 6; ++i)
				if (dir == Utilities.Directions[i])
				{
					proximityTarget = true;
					break;
				}
			if (!proximityTarget)
				return ActionTargetCheckInfo.None;
		}

		var info = CheckTargetLegacy(target);

		// Adjacent melee hits become ActionHalf when reduceMeleeDamage is set. This return comes
		// before the rangeAccurate test.
		if (info == ActionTargetCheckInfo.Action && _inProximity && proximity == ActionRangedProximity.Melee && reduceMeleeDamage)
			return ActionTargetCheckInfo.ActionHalf;

		// for spells with rangeAccurate
		if (info == ActionTargetCheckInfo.Action && rangeAccurate > 0 && owner != null)
		{
			var distance = SingletonBehaviour<BattleScene>.current.GetDistance(target.tileX, target.tileY, owner.tile.tileX, owner.tile.tileY, null);
			// Beyond rangeAccurate the action is still allowed but at half. For example,
			// rangeAccurate 3 with a distance of 5 gives ActionHalf.
			if (distance > rangeAccurate)
			{
				info = ActionTargetCheckInfo.ActionHalf;
			}
		}

		return info;
	}

	public override void StartWaitingState(WaitingForPlayerActionState state)
	{
		var battle = SingletonBehaviour<BattleScene>.current;
		var field = battle.field;
		// No perimeter is drawn when there is no owner, when range is unlimited or 0, when range
		// covers both field dimensions, or when a minimum range applies.
		if (!owner || range <= 0 || (range >= field.rows && range >= field.columns) || rangeMin > 0) return;

		state.BuildPerimeter(owner.tile.index, range);
	}
		

	ActionTargetCheckInfo CheckTargetLegacy(FieldTile target)
	{
		var creature = target.creature;

		BattlePlayerBase player = null;
		if (owner != null)
		{
			player = owner.player;
			
			// Distance limits apply only when there is an owner. Without one, player stays null,
			// so only the AnyCreature and free-tile rules can pass.
			if (range >= 0 || rangeMin > 0)
			{
				var distance = SingletonBehaviour<BattleScene>.current.GetDistance(target.tileX, target.tileY, owner.tile.tileX, owner.tile.tileY, null);
				if (distance < rangeMin || (range >= 0 && distance > range))
					return ActionTargetCheckInfo.None;
			}
		}

		if (!creature)
		{
			if ((targetType & ActionTargetType.FreeTile) != 0 && target.IsFreeFor(null))
				return ActionTargetCheckInfo.Action;

			// An empty tile that fails the FreeTile rule still returns Hint when both rangeMin and
			// a range are set.
			if (rangeMin > 0 && range != -1 && target.IsFreeFor(null))
				return ActionTargetCheckInfo.Hint;

			return ActionTargetCheckInfo.None;
		}

		if (targetType == ActionTargetType.AnyCreature)
			return ActionTargetCheckInfo.Action;

		if (player != null && SingletonBehaviour<BattleScene>.current.IsAlly(owner, player, creature) && (targetType & ActionTargetType.Ally) != 0)
			return ActionTargetCheckInfo.Action;

		if (player != null && SingletonBehaviour<BattleScene>.current.IsEnemy(owner, player, creature) && (targetType & ActionTargetType.Enemy) != 0)
			return ActionTargetCheckInfo.Action;

		return ActionTargetCheckInfo.None;
	}

	int GetMeleeDistance(FieldTile tile, out FieldTile from)
	{
		// Breadth-first walk from the owner's tile over tiles the creature can pass through. The
		// result is the step count of the first dequeued tile that neighbours the target and is
		// free for the owner, and that tile is returned as the standing position.
		var field = owner.tile;

		var battle = SingletonBehaviour<BattleScene>.current;
		var info = battle.AcquireUtilityMap();

		info.map[field.tileX, field.tileY].marked = true;
		info.map[field.tileX, field.tileY].value = 0;
		info.queue.Enqueue(new RalteNex.IntVector2(field.tileX, field.tileY));
		while (info.queue.Count > 0)
		{
			var index = info.queue.Dequeue();
			for (int i = 0; i < 6; ++i)
			{
				var ni = index + Utilities.Directions[i];
				var tn = battle.field.GetTileAtIndex(ni);

				if (tn == tile && battle.field.GetTileAtIndex(index).IsFreeFor(owner))
				{
					var result = info.map[index.x, index.y].value;

					battle.ReleaseUtilityMap(info);

					from = battle.field.GetTileAtIndex(index);
					return result;
				}

				if (tn == null || info.map[ni.x, ni.y].marked || !owner.creature.CanPassThroughTile(tn))
					continue;

				info.map[ni.x, ni.y].marked = true;
				info.map[ni.x, ni.y].value = info.map[index.x, index.y].value + 1;
				info.queue.Enqueue(ni);
			}
		}

		battle.ReleaseUtilityMap(info);

		from = null;
		return -1;
		
	}

	int GetRangedDistance(FieldTile tile, bool checkRange, out FieldTile from)
	{
		// Range: positive numbers for walkable tiles, negative for obstacles (blocking shot)
		// Ray: [-2, -inf)

		var info = SingletonBehaviour<BattleScene>.current.AcquireUtilityMap();

		// Phase one floods outward from the target, writing -2 - d on each tile at distance d. For
		// example, with range 2 the target holds -2, ring 1 holds -3 and ring 2 holds -4. Tiles
		// already negative are skipped, and expansion continues while the next ring is within
		// range or below rangeMin.
		if (checkRange)
		{
			info.map[tile.tileX, tile.tileY].value = -2;
			if (rangeMin > 1 || range >= 1)
				info.queue.Enqueue(new RalteNex.IntVector2(tile.tileX, tile.tileY));

			while (info.queue.Count > 0)
			{
				var index = info.queue.Dequeue();
				var ray = -info.map[index.x, index.y].value - 1;
				for (int i = 0; i < 6; ++i)
				{
					var ni = index + Utilities.Directions[i];
					var t = SingletonBehaviour<BattleScene>.current.field.GetTileAtIndex(ni);

					if (t == null || info.map[ni.x, ni.y].value < 0)
						continue;

					info.map[ni.x, ni.y].value = -ray - 2;

					if (rangeMin > ray + 1 || range >= ray + 1)
						info.queue.Enqueue(ni);
				}
			}
		}

		// Tiles next to live creatures of other players are overwritten with -1. That value fails
		// both acceptance tests below, so no standing spot is chosen beside an enemy.
		if (proximity != 0)
		{
			// enumerate enemies and place negative values on their tiles (they can be obstacles too)
			foreach (var source in SingletonBehaviour<BattleScene>.current.totalCreatures)
			{
				if (source.isDead || source.player == owner.player)
					continue;

				var pos = new RalteNex.IntVector2(source.tile.tileX, source.tile.tileY);
				for (int i = 0; i < 6; ++i)
				{
					var npos = pos + Utilities.Directions[i];
					var t = SingletonBehaviour<BattleScene>.current.field.GetTileAtIndex(npos);
					if (t == null)
						continue;
					info.map[npos.x, npos.y].value = -1;
				}
			}
		}

		var battle = SingletonBehaviour<BattleScene>.current;
		var field = owner.tile;

		var checkTargetValue = info.map[field.tileX, field.tileY].value;
		int result = -1;

		// The owner's own tile is tested first. Unlimited range with a non-negative value, or a
		// decoded ray distance of at least rangeMin, means the owner can act without moving and
		// the result is 0.
		if(range < 0 && checkTargetValue >= 0) {
			from = field;
			result = 0;
		} else if(checkTargetValue < -1 && -checkTargetValue - 2 >= rangeMin) {
			from = field;
			result = 0;
		} else {
			from = null;

			// Otherwise a breadth-first walk over passable tiles reads each neighbour's stamped
			// value before overwriting it with the step count. It stops at the first free tile
			// that passes the same test, so a valid spot two steps away returns 2.
			info.map[field.tileX, field.tileY].marked = true;
			info.map[field.tileX, field.tileY].value = 0;
			info.queue.Enqueue(new RalteNex.IntVector2(field.tileX, field.tileY));

			while (result == -1 && info.queue.Count > 0)
			{
				var index = info.queue.Dequeue();
				for (int i = 0; i < 6; ++i)
				{
					var ni = index + Utilities.Directions[i];
					var tn = battle.field.GetTileAtIndex(ni);

					if (tn == null || info.map[ni.x, ni.y].marked || !owner.creature.CanPassThroughTile(tn))
						continue;

					checkTargetValue = info.map[ni.x, ni.y].value;

					if(range < 0 && checkTargetValue >= 0 && tn.IsFreeFor(owner)) {
						result = info.map[index.x, index.y].value + 1;
						from = tn;
						break;
					}

					if (checkTargetValue < -1 && -checkTargetValue - 2 >= rangeMin && tn.IsFreeFor(owner)) {
						result = info.map[index.x, index.y].value + 1;
						from = tn;
						break;
					}

					info.map[ni.x, ni.y].marked = true;
					info.map[ni.x, ni.y].value = info.map[index.x, index.y].value + 1;
					info.queue.Enqueue(ni);
				}
			}
		}

		battle.ReleaseUtilityMap(info);
		return result;
	}

	IEnumerable<ActionTarget> EnumerateProximityCreatureTargets()
	{
		// Matches targetType by exact value. Each match is reported at distance 0, with the
		// owner's tile as the position to act from.
		foreach (var t in owner.tile)
		{
			if (t.creature == null)
				continue;

			if (targetType == ActionTargetType.AnyCreature || 
				(targetType == ActionTargetType.Ally && SingletonBehaviour<BattleScene>.current.IsAlly(owner, player, t.creature)) ||
				(targetType == ActionTargetType.Enemy && SingletonBehaviour<BattleScene>.current.IsEnemy(owner, player, t.creature)))
				yield return new ActionTarget { stack = t.creature,  distanceToAct = 0, positionToAct = owner.tile };
		}
	}
}
