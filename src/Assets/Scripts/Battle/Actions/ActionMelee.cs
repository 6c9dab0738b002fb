/*
 * Basic melee attack. It defaults to range 1 against enemies, rolls one ActionDamage, then applies
 * each ActionEffect while the target is still alive. GetDistanceToAct runs a breadth-first search
 * over the six neighbour directions from the owner's tile. The search finds the closest free tile
 * adjacent to the target and the step count to reach it. MarkTarget turns that count and the
 * owner's action points into Action, MoveAndAction or None.
 */
using FixMath.NET;
using RalteNex;

public class ActionMelee : LegacyCreatureAction
{
    public ActionDamage damage;
    public ActionEffect[] effects;
    public bool canRetaliate = true;
    public bool canProvokeRetaliation = true;

    public ActionMelee()
    {
        range = 1;
        targetType = ActionTargetType.Enemy;
    }

    public override bool isTouchAttack
    {
        get { return true; }
    }

    public override ActionDamage GetDamageDisplayInfo()
    {
        if (damage.maxValue <= 0)
        {
            return base.GetDamageDisplayInfo();
        }
        return damage;
    }

    public override DamageInput GetDamageInput(FieldTile target)
    {
        return damage.CreateDamageInput(Fix64.One);
    }

    public override bool CanRetaliate()
    {
        return canRetaliate;
    }

    public override bool CanProvokeRetaliation(CreatureStack retaliator)
    {
        return canProvokeRetaliation;
    }

    public override Fix64 GetAverageDamage(CreatureStack enemy)
    {
        DamageData data = CreatureStack.CalculateDamageData(enemy, owner, this, damage, Fix64.One);
        Fix64 average = (data.minValue + data.maxValue) / (Fix64)2;
        // Expected damage is the mean roll scaled by the average crit bonus. For example, rolls
        // 10..20 average 15; with 20% crit and a CriticalFactor of 2 this gives (1 + 0.2 × 1) × 15
        // = 18.
        return (Fix64.One + (Fix64)damage.criticalPercent / (Fix64)100 * (Global.CriticalFactor - Fix64.One)) * average;
    }

    public override int GetDistanceToAct(FieldTile tile, out FieldTile from)
    {
        if (owner == null)
        {
            from = null;
            return -1;
        }
        FieldTile start = owner.tile;
        BattleScene scene = SingletonBehaviour<BattleScene>.current;
        // The map comes from a shared pool and is marked in place; each return below hands it back
        // with ReleaseUtilityMap.
        UtilityMap map = scene.AcquireUtilityMap();
        map.map[start.tileX, start.tileY].marked = true;
        map.map[start.tileX, start.tileY].value = 0;
        map.queue.Enqueue(new IntVector2(start.tileX, start.tileY));
        while (map.queue.Count > 0)
        {
            IntVector2 current = map.queue.Dequeue();
            for (int direction = 0; direction < 6; direction++)
            {
                IntVector2 next = current + Utilities.Directions[direction];
                FieldTile nextTile = scene.field.GetTileAtIndex(next);
                // The target tile is never enqueued, so paths do not pass through it. A neighbour
                // that is the target makes the current tile a standing spot if it is free for the
                // owner. Breadth-first order makes the first such spot the one with the fewest
                // steps; an adjacent target usually yields the owner's own tile at distance 0.
                if (nextTile == tile)
                {
                    if (scene.field.GetTileAtIndex(current).IsFreeFor(owner))
                    {
                        int distance = map.map[current.x, current.y].value;
                        from = scene.field.GetTileAtIndex(current);
                        scene.ReleaseUtilityMap(map);
                        return distance;
                    }
                }
                else
                {
                    // Off-field, already visited and impassable tiles are not expanded; each tile
                    // is entered once with the step count of its first visit.
                    if (nextTile == null || map.map[next.x, next.y].marked || !owner.creature.CanPassThroughTile(nextTile))
                    {
                        continue;
                    }
                    map.map[next.x, next.y].marked = true;
                    map.map[next.x, next.y].value = map.map[current.x, current.y].value + 1;
                    map.queue.Enqueue(next);
                }
            }
        }
        scene.ReleaseUtilityMap(map);
        from = null;
        return -1;
    }

    public override ActionTargetCheckInfo MarkTarget(FieldTile target, bool retaliation)
    {
        CreatureStack creature = target.creature;
        BattlePlayerBase ownerPlayer = null;
        // Without an owner the distance stays 0 and ownerPlayer stays null, so only free tiles or
        // AnyCreature targeting can succeed.
        int distance = 0;
        if (owner != null)
        {
            FieldTile from;
            distance = GetDistanceToAct(target, out from);
            // A target needing movement must be fewer steps away than the owner has action points.
            // With 3 points, 2 steps pass and 3 steps return None.
            if (distance < 0 || distance > 0 && distance >= owner.GetActionPoints())
            {
                return ActionTargetCheckInfo.None;
            }
            ownerPlayer = owner.player;
        }
        if (creature == null)
        {
            if ((targetType & ActionTargetType.FreeTile) != 0 && target.IsFreeFor(null))
            {
                return ActionTargetCheckInfo.Action;
            }
            return ActionTargetCheckInfo.None;
        }
        if (retaliation)
        {
            // Retaliation never moves, so only a target reachable from the current tile qualifies.
            return distance == 0 ? ActionTargetCheckInfo.Action : ActionTargetCheckInfo.None;
        }
        // AnyCreature skips the ally and enemy checks entirely.
        if (targetType == ActionTargetType.AnyCreature)
        {
            return distance == 0 ? ActionTargetCheckInfo.Action : ActionTargetCheckInfo.MoveAndAction;
        }
        if (ownerPlayer != null && SingletonBehaviour<BattleScene>.current.IsAlly(owner, ownerPlayer, creature, null) && (targetType & ActionTargetType.Ally) != 0)
        {
            return distance == 0 ? ActionTargetCheckInfo.Action : ActionTargetCheckInfo.MoveAndAction;
        }
        if (ownerPlayer != null && SingletonBehaviour<BattleScene>.current.IsEnemy(owner, ownerPlayer, creature, null) && (targetType & ActionTargetType.Enemy) != 0)
        {
            return distance == 0 ? ActionTargetCheckInfo.Action : ActionTargetCheckInfo.MoveAndAction;
        }
        return ActionTargetCheckInfo.None;
    }

    protected override void Apply(FieldTile target)
    {
        CreatureStack creature = target.creature;
        // Damage is skipped on dead targets and when maxValue ≤ 0. The effects below re-check
        // isDead, since this hit may have killed the target.
        if (creature != null && !creature.isDead && damage.maxValue > 0)
        {
            target.creature.TakeActionDamage(owner, this, damage, Fix64.One, animationSequence);
        }
        if (effects != null && effects.Length > 0)
        {
            foreach (ActionEffect actionEffect in effects)
            {
                if (creature != null && !creature.isDead)
                {
                    // The effect is scaled by the owner's stack count, or by 1 when there is no
                    // owner.
                    CreatureActionExtensions.Apply(actionEffect, player, creature, owner != null ? owner.count : 1, animationSequence);
                }
            }
        }
    }
}
