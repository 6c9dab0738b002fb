/*
 * Teleports the owner to a free target tile, then damages every enemy within radius hex steps of
 * it, not counting the target tile itself. Targets are found by a breadth-first spread over six
 * neighbours, using a pooled UtilityMap. ApplyPerTarget is virtual, so subclasses can change what
 * happens on each tile.
 */
using UnityEngine;
using RalteNex;
using FixMath.NET;


public class ActionTeleportWave : TargetedCreatureAction
{
	public ActionDamage damage;
	public int radius = 1;
	
	protected override void Apply(FieldTile target)
	{
		if (!target.IsFreeForCreature(owner.creature))
			return;
		
		owner.SetPosition(target.transform.position);
		target.AttachStack(owner);
		BattleScene.current.AnimateTileActions(owner, animationSequence);
		
		// With no positive maximum damage the action is a plain teleport.
		if (damage.maxValue <= 0)
			return;
		
		BattleScene scene = BattleScene.current;
		UtilityMap m = scene.AcquireUtilityMap();
		
		// Marks are reset because the pooled map keeps state from earlier use.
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
			
			// value is the step distance from the centre. Distance 0 is skipped, so radius 2 hits
			// the rings at distances 1 and 2.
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
					// Neighbours for which GetTileAtIndex gives null are skipped; marking stops a
					// tile from being queued twice.
					if (tile != null)
						if (!m.map[next.x, next.y].marked)
						{
							m.map[next.x, next.y].value = currentValue + 1;
							m.map[next.x, next.y].marked = true;
							m.queue.Enqueue(next);
						}
				}
		}
		
		// Returns the map to the scene's pool, pairing the earlier Acquire.
		scene.ReleaseUtilityMap(m);
	}
	
	protected virtual void ApplyPerTarget(FieldTile tile)
	{
		if (tile.creature != null && !tile.creature.isDead && BattleScene.current.IsEnemy(owner, player, tile.creature))
			tile.creature.TakeActionDamage(owner, this, damage, FixMath.NET.Fix64.One, animationSequence);
	}

	public override bool IsAvailable()
	{
		if (!base.IsAvailable())
			return false;
		
		if (owner != null)
		{
			if (owner.GetEffectiveAttributes().effectiveSpeed == 0)
				return false;
		}
		return true;
	}

	public override bool CanRetaliate()
	{
		return false;
	}

	public override bool CanProvokeRetaliation(CreatureStack retaliator)
	{
		return false;
	}
}
