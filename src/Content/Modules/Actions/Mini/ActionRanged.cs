/*
 * Ranged attack that tracks whether its owner stands next to an enemy, and changes behaviour
 * through the proximity setting. Disallowed blocks the action there, Melee restricts it to
 * adjacent targets and melee movement, and Allowed leaves it unaffected. Damage halves beyond
 * rangeAccurate, and proximity replaces that factor with proximityDamageFactor; preview, marking
 * and the actual hit share these rules. _inProximity is set only by UpdateState and is read by
 * availability, targeting, animation and damage. GetDistanceToAct uses breadth-first searches over
 * the hex field to find how far the owner must walk to shoot or strike.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

using FixMath.NET;
using RalteNex;

public class ActionRanged: LegacyCreatureAction
{
	// Inspector vars

	public int						rangeAccurate;
	public ActionRangedProximity	proximity;
	public ActionDamage				damage;
	public ActionEffect[]			effects;
	public AnimationBase			proximityAnimation;

    [SerializeField]
	private bool					_isTouchAttack = false;

	// Code vars

	protected bool					_inProximity;

	/// <summary>
	/// While in proximity or retaliating this replaces the range factor rather than multiplying it.
	/// </summary>
	public float proximityDamageFactor = 1;

	// Properties

	public bool						inProximity { get { return _inProximity; } }

	public override bool isTouchAttack { get { return _isTouchAttack; } }

	// Methods

	public override DamageInput GetDamageInput(FieldTile target)
	{
		Fix64 damageFactor = Fix64.One;
		// Example: rangeAccurate 4 and a target 6 tiles away gives 1/2; in proximity with
		// proximityDamageFactor 0.75 the factor is 0.75 whatever the distance.
		if (damage.maxValue > 0 && target && target.creature)
		{
			int distance;
			if (owner != null && rangeAccurate > 0)
			{
				distance = SingletonBehaviour<BattleScene>.current.GetDistance(
					owner.tile.tileX, owner.tile.tileY, target.tileX, target.tileY);
				if (distance > rangeAccurate)
					damageFactor = (Fix64)1 / (Fix64)2;
			}
			if (_inProximity)
				damageFactor = proximityDamageFactor.ToFix64();
		}

		return damage.CreateDamageInput(damageFactor);
	}

	public override ActionDamage GetDamageDisplayInfo()
	{
		// Actions without damage fall back to the base display info.
		if (damage.maxValue <= 0)
			return base.GetDamageDisplayInfo();
		return damage;
	}

	public override void UpdateState()
	{
		_inProximity = false;
		// A retaliating ranged action counts as in proximity, matching MarkTarget, which accepts
		// retaliation targets only when they are adjacent.
		if (SingletonBehaviour<BattleScene>.current.retaliation == this)
		{
			_inProximity = true;
			return;
		}

		if (owner != null)
		{
			foreach (var tile in owner.tile)
			{
				if (tile.creature == null)
					continue;
				if (owner.creature.CanIgnoreProximity(tile.creature))
					continue;

				// Creatures the owner may ignore for proximity are skipped first. IsEnemy is then
				// checked both ways, so either side counting the other as an enemy is enough.
				if (SingletonBehaviour<BattleScene>.current.IsEnemy(tile.creature, null, owner, null) ||
					SingletonBehaviour<BattleScene>.current.IsEnemy(owner, null, tile.creature, null))
				{
					_inProximity = true;
					break;
				}
			}
		}
	}

	public override bool IsAvailable()
	{
		return base.IsAvailable() && (!_inProximity || proximity != ActionRangedProximity.Disallowed);
	}

	public override bool HasAvailabilityDescription()
	{
		if (_inProximity && proximity == ActionRangedProximity.Disallowed)
			return true;
		return base.HasAvailabilityDescription();
	}

	public override string GetAvailabilityDescription()
	{
		return base.GetAvailabilityDescription() ?? Localization.GetMessage("Actions.RangedNotAvailable");
	}

	public override Fix64 GetAverageDamage(CreatureStack enemy)
	{
		var data = CreatureStack.CalculateDamageData(enemy, owner, this, damage, Fix64.One);
		// Assuming flat probability distribution
		Fix64 avgDamage = (data.minValue + data.maxValue) / (Fix64)2;
		// Example: min 4 and max 8 average 6; with criticalPercent 20 and a critical factor of 2
		// the estimate is 6 * 1.2 = 7.2.
		return 
			(Fix64.One + ((Fix64)damage.criticalPercent) / (Fix64)100 * (Global.CriticalFactor - Fix64.One)) * avgDamage;
	}

	public override int GetDistanceToAct(FieldTile tile, out FieldTile from)
	{
		if (owner == null)
		{
			from = null;
			return -1;
		}
		
		// With no range limit, no minimum range and proximity allowed, the owner can act from
		// where it stands.
		bool checkRange = range >= 0 || rangeMin > 0;
		if (!checkRange && proximity == ActionRangedProximity.Allowed)
		{
			from = owner.tile;
			return 0;
		}
		int distance = GetRangedDistance(tile, checkRange, out from);

		// A stack with zero effective speed cannot walk to a firing tile, so any positive distance
		// becomes unreachable.
		if (distance > 0)
		{
			if (owner != null)
			{
                var attributes = owner.GetEffectiveAttributes();
				if (attributes.effectiveSpeed == 0)
					distance = -1;
			}
		}

		// Under Melee proximity the action falls back to walking next to the target when no firing
		// tile is found.
		if (distance == -1 && proximity == ActionRangedProximity.Melee)
			distance = GetMeleeDistance(tile, out from);

		return distance;
	}

	public override System.Collections.Generic.IEnumerable<ActionTarget> EnumerateCreatureTargets()
	{
		if (inProximity && proximity == ActionRangedProximity.Disallowed)
			return new ActionTarget[0];
		if (inProximity && proximity == ActionRangedProximity.Melee)
			return EnumerateProximityCreatureTargets();

		return base.EnumerateCreatureTargets();
	}

	public override ActionTargetCheckInfo MarkTarget(FieldTile target, bool retaliation)
	{
		if (retaliation || (_inProximity && proximity == ActionRangedProximity.Melee))
		{
			// Adjacency is tested against the six hex directions, and retaliation returns here
			// without the base checks.
			var diff = new IntVector2(target.tileX - owner.tile.tileX, target.tileY - owner.tile.tileY);
			bool found = false;
			for (int i = 0; i < 6; i++)
			{
				if (diff == Utilities.Directions[i])
				{
					found = true;
					break;
				}
			}
			if (!found)
				return ActionTargetCheckInfo.None;

			if (retaliation)
				return proximityDamageFactor < 1 ? ActionTargetCheckInfo.ActionHalf : ActionTargetCheckInfo.Action;
		}

		var ret = base.MarkTarget(target, retaliation);
		if (ret == ActionTargetCheckInfo.Action && _inProximity &&
			proximity == ActionRangedProximity.Melee &&
			proximityDamageFactor < 1)
		{
			return ActionTargetCheckInfo.ActionHalf;
		}

		// Beyond rangeAccurate the mark becomes ActionHalf, matching the 1/2 damage factor.
		if (ret == ActionTargetCheckInfo.Action && rangeAccurate > 0)
		{
			int distance = SingletonBehaviour<BattleScene>.current.GetDistance(
				target.tileX, target.tileY, owner.tile.tileX, owner.tile.tileY);
			if (distance > rangeAccurate)
				ret = ActionTargetCheckInfo.ActionHalf;
		}

		return ret;
	}

	public bool canRetailate = true;
	public bool canProvokeRetaliation = true;

	public override bool CanRetaliate()
	{
		return canRetailate;
	}

	public override bool CanProvokeRetaliation(CreatureStack retaliator)
	{
		return canProvokeRetaliation;
	}

	public override void StartWaitingState(WaitingForPlayerActionState state)
	{
		// Make a perimeter around owner up to length of range of action
		var field = SingletonBehaviour<BattleScene>.current.field;
		// No perimeter is built for a non-positive range, a range covering both field dimensions,
		// or any minimum range.
		if (range <= 0 || (range >= field.rows && range >= field.columns) || rangeMin > 0)
			return;
		state.BuildPerimeter(owner.tile.index, range);
	}

	// Protected methods

	protected override IAnimation ResolveAnimation()
	{
		if (_inProximity && proximityAnimation != null)
		{
			var animation = AnimationBase.GetAnimation(proximityAnimation);
			if (animation != null)
				return animation;
		}

		return base.ResolveAnimation();
	}

	protected override void Apply(FieldTile target)
	{
		var creature = target.creature;
		if (!creature)
			return;

        // Effects are prepared before the damage and applied after it, passing the owner's count,
        // or 1 when there is no owner.
        var effectData = effects.PreAnimate(creature, animationSequence);

		if (damage.maxValue > 0)
		{
			Fix64 damageFactor = Fix64.One;
			if (owner != null && rangeAccurate > 0)
			{
				int distance = SingletonBehaviour<BattleScene>.current.GetDistance(
					owner.tile.tileX, owner.tile.tileY, targetTile.tileX, targetTile.tileY);
				if (distance > rangeAccurate)
					damageFactor = (Fix64)1 / (Fix64)2;
			}
			if (_inProximity)
				damageFactor = proximityDamageFactor.ToFix64();

			creature.TakeActionDamage(owner, this, damage, damageFactor, animationSequence);
		}

        effectData.Apply(player, creature, owner != null ? owner.count : 1, animationSequence);
	}

	// Private methods

	private int GetMeleeDistance(FieldTile tile, out FieldTile from)
	{
		// Breadth-first search from the owner over passable tiles, with value holding the steps
		// from the owner. It returns the steps to the first free tile next to the target and puts
		// that tile in from, or returns -1 and null. The utility map is released on both exits.
		FieldTile start = owner.tile;

		var battle = SingletonBehaviour<BattleScene>.current;
		var map = battle.AcquireUtilityMap();

		map.map[start.tileX, start.tileY].marked = true;
		map.map[start.tileX, start.tileY].value = 0;
		map.queue.Enqueue(new IntVector2(start.tileX, start.tileY));

		while (map.queue.Count > 0)
		{
			var value = map.queue.Dequeue();
			for (int i = 0; i < 6; i++)
			{
				var value2 = value + Utilities.Directions[i];
				var tile2 = battle.field.GetTileAtIndex(value2);
				// The target tile itself need not be passable; only the tile to stand on must be
				// free for the owner.
				if (tile2 == tile &&
					battle.field.GetTileAtIndex(value).IsFreeFor(owner))
				{
					int ret = map.map[value.x, value.y].value;
					battle.ReleaseUtilityMap(map);
					from = battle.field.GetTileAtIndex(value);
					return ret;
				}

				if (tile2 == null || map.map[value2.x, value2.y].marked)
					continue;

				if (!owner.creature.CanPassThroughTile(tile2))
					continue;

				map.map[value2.x, value2.y].marked = true;
				map.map[value2.x, value2.y].value = map.map[value.x, value.y].value + 1;
				map.queue.Enqueue(value2);
			}
		}
		battle.ReleaseUtilityMap(map);
		from = null;

		return -1;
	}

	private int GetRangedDistance(FieldTile tile, bool checkRange, out FieldTile from)
	{
		// The first phase spreads out from the target and codes each reached tile as -(distance
		// from target)-2. The target holds -2 and its neighbours -3. Tiles are coded while their
		// distance is at most range or below rangeMin.
		var battle = SingletonBehaviour<BattleScene>.current;
		var map = battle.AcquireUtilityMap();

		if (checkRange)
		{
			map.map[tile.tileX, tile.tileY].value = -2;
			if (rangeMin > 1 || range >= 1)
				map.queue.Enqueue(new IntVector2(tile.tileX, tile.tileY));
			while (map.queue.Count > 0)
			{
				var value = map.queue.Dequeue();
				// valueFix decodes the current tile's distance from the target.
				int valueFix = -map.map[value.x, value.y].value - 2;
				for (int i = 0; i < 6; i++)
				{
					var value2 = value + Utilities.Directions[i];
					var tile2 = battle.field.GetTileAtIndex(value2);
					// Tiles that already hold a negative code are not revisited.
					if (tile2 == null || map.map[value2.x, value2.y].value < 0)
						continue;

					map.map[value2.x, value2.y].value = -(valueFix+1)-2;
					if (rangeMin > valueFix + 2 || range >= valueFix + 2)
						map.queue.Enqueue(value2);
				}
			}
		}

		// Unless proximity is allowed, every tile next to a living creature of another player is
		// set to -1. This overrides range codes, so those tiles never count as firing positions.
		if (proximity != ActionRangedProximity.Allowed)
		{
			foreach (var creature in battle.totalCreatures)
			{
				if (creature.isDead || creature.player == owner.player)
					continue;

				var start = new IntVector2(creature.tile.tileX, creature.tile.tileY);
				for (int i = 0; i < 6; i++)
				{
					var value = start + Utilities.Directions[i];
					var tile2 = battle.field.GetTileAtIndex(value);
					if (tile2 == null)
						continue;

					map.map[value.x, value.y].value = -1;
				}
			}
		}

		var startTile = owner.tile;
		int targetDist = map.map[startTile.tileX, startTile.tileY].value;
		int resultDist = -1;
		// Code -1 fails both firing tests, and a non-negative value means neither phase touched
		// the tile. Example: with range 3 and rangeMin 2, an owner at distance 2 from the target
		// holds -4; -(-4)-2 = 2 >= 2, so it fires from its own tile at distance 0.
		if (range < 0 && targetDist >= 0)
		{
			from = startTile;
			resultDist = 0;
		}
		else if (targetDist < -1 && (-(targetDist)-2) >= rangeMin)
		{
			from = startTile;
			resultDist = 0;
		}
		else
		{
			// Otherwise search from the owner over passable tiles, where value now counts steps. A
			// value is overwritten only after its tile fails the firing tests, so codes of tiles
			// not yet reached stay readable.
			from = null;
			map.map[startTile.tileX, startTile.tileY].marked = true;
			map.map[startTile.tileX, startTile.tileY].value = 0;
			map.queue.Enqueue(new IntVector2(startTile.tileX, startTile.tileY));
			while (resultDist == -1 && map.queue.Count > 0)
			{
				var value = map.queue.Dequeue();
				for (int i = 0; i < 6; i++)
				{
					var value2 = value + Utilities.Directions[i];
					var tile2 = battle.field.GetTileAtIndex(value2);
					if (tile2 == null || map.map[value2.x, value2.y].marked)
						continue;

					if (!owner.creature.CanPassThroughTile(tile2))
						continue;

					targetDist = map.map[value2.x, value2.y].value;
					if (range < 0 && targetDist >= 0 && tile2.IsFreeFor(owner))
					{
						// The distance is one step past the tile being expanded, so a firing tile
						// two hexes away returns 2.
						resultDist = map.map[value.x, value.y].value + 1;
						from = tile2;
						break;
					}

					if (targetDist < -1 && -(targetDist) - 2 >= rangeMin && tile2.IsFreeFor(owner))
					{
						resultDist = map.map[value.x, value.y].value + 1;
						from = tile2;
						break;
					}

					map.map[value2.x, value2.y].marked = true;
					map.map[value2.x, value2.y].value = map.map[value.x, value.y].value + 1;
					map.queue.Enqueue(value2);
				}
			}
		}
		battle.ReleaseUtilityMap(map);

		return resultDist;
	}

	private IEnumerable<ActionTarget> EnumerateProximityCreatureTargets()
	{
		// Each creature around the owner's tile that fits targetType is offered at distance 0,
		// acting from the owner's own tile.
		foreach (var t in owner.tile)
		{
			if (t.creature == null)
				continue;

			if (targetType == ActionTargetType.AnyCreature ||
				(targetType == ActionTargetType.Ally && SingletonBehaviour<BattleScene>.current.IsAlly(owner, player, t.creature, null)) ||
				(targetType == ActionTargetType.Enemy && SingletonBehaviour<BattleScene>.current.IsEnemy(owner, player, t.creature, null)))
			{
				yield return new ActionTarget()
				{
					stack = t.creature,
					distanceToAct = 0,
					positionToAct = owner.tile
				};
			}
		}
	}
}
