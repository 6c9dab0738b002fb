/*
 * Damages every enemy within radius hex steps of the target tile, not counting the centre, with no
 * movement by the owner. Targets are found by a breadth-first spread over six neighbours in a
 * pooled UtilityMap. ApplyPerTarget is virtual so subclasses can add per-tile effects.
 */
using UnityEngine;
using RalteNex;
using FixMath.NET;


public class ActionWave : LegacyCreatureAction
{
	public ActionDamage damage;
	public int radius = 1;
	
	protected override void Apply(FieldTile target)
	{
		// No positive maximum damage means nothing happens at all.
		if (damage.maxValue <= 0)
			return;
		
		BattleScene scene = BattleScene.current;
		UtilityMap m = scene.AcquireUtilityMap();
		
		for (int i = 0; i < scene.mapWidth; i++) 
		for (int j = 0; j < scene.mapHeight; j++) 
			m.map[i, j].marked = false;
		
		IntVector2 current = new IntVector2(targetTile.tileX, targetTile.tileY);
		m.map[current.x, current.y].value = 0;
		m.map[current.x, current.y].marked = true;
		m.queue.Enqueue(current);
		while (m.queue.Count != 0) 
		{
			current = m.queue.Dequeue();
			int currentValue = m.map[current.x, current.y].value;
			
			// The centre has distance 0 and is never hit; radius 1 reaches only the six adjacent
			// tiles.
			if (currentValue > 0)
			{
				FieldTile tile = targetTile.field.GetTileAtIndex(current.x, current.y);
				ApplyPerTarget(tile);
			}
			
			if (currentValue < radius)
				for (int i = 0; i < 6; i++) 
				{
					var next = current + Utilities.Directions[i];
					FieldTile tile = targetTile.field.GetTileAtIndex(next.x, next.y);
					if (tile != null)
						if (!m.map[next.x, next.y].marked)
						{
							m.map[next.x, next.y].value = currentValue + 1;
							m.map[next.x, next.y].marked = true;
							m.queue.Enqueue(next);
						}
				}
		}

		// The pooled map must be released after every Acquire.
		scene.ReleaseUtilityMap(m);
	}
	
	public override bool CanRetaliate()
	{
		return false;
	}
	
	public override bool CanProvokeRetaliation(CreatureStack retaliator)
	{
		return false;
	}

	public override Fix64 GetAverageDamage(CreatureStack enemy)
	{
		var dd = CreatureStack.CalculateDamageData(enemy, owner, this, damage, Fix64.One);
		// Example: min 10 and max 20 give an average of 15. With a criticalPercent of 20 and a
		// CriticalFactor of 2, the result is (1 + 0.2 × 1) × 15 = 18.
		Fix64 average = (dd.minValue + dd.maxValue) / (Fix64)2;
		return (Fix64.One + (Fix64)damage.criticalPercent / (Fix64)100 * (Global.CriticalFactor - Fix64.One)) * average;
	}

	public override DamageInput GetDamageInput(FieldTile target)
	{
		return damage.CreateDamageInput(Fix64.One);
	}
	
	public override int GetDistanceToAct(FieldTile tile, out FieldTile from)
	{
		// Distance 0 from the owner's own tile means the action never needs a move first.
		from = owner != null ? owner.tile : null;
		return 0;
	}
	
	/// <summary>
	/// Empty tiles, dead creatures and non-enemies are skipped.
	/// </summary>
	protected virtual void ApplyPerTarget(FieldTile tile)
	{
		if (tile.creature != null && !tile.creature.isDead && BattleScene.current.IsEnemy(owner, player, tile.creature))
			tile.creature.TakeActionDamage(owner, this, damage, FixMath.NET.Fix64.One, animationSequence);
	}
}
