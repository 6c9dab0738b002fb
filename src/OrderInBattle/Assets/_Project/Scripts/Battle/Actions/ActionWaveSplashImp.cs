/*
 * Ranged form of the splash wave: the inherited damage hits the creature on the target tile, then
 * splashDamage hits that creature's allies within radius hex steps.
 */
using UnityEngine;
using RalteNex;


public class ActionWaveSplashImp : ActionRanged
{
	public ActionDamage splashDamage;
	public int radius = 1;
	
	protected override void Apply(FieldTile target)
	{
		BattlePlayerBase creaturePlayer = null;
		CreatureStack stack = targetTile.creature;

		// The side is captured before the hit, so a killed target still defines who gets splashed.
		if (stack != null)
			creaturePlayer = stack.player;

		if (stack != null && damage.maxValue > 0)
			stack.TakeActionDamage(owner, this, damage, FixMath.NET.Fix64.One, animationSequence);

		// No positive splash damage or a radius under 1 ends the action after the main hit.
		if (splashDamage.maxValue <= 0 || radius < 1)
			return;

		BattleScene scene = BattleScene.current;
		RalteNex.UtilityMap m = scene.AcquireUtilityMap();

		for (int i = 0; i < scene.mapWidth; i++)
			for (int j = 0; j < scene.mapHeight; j++)
				m.map[i, j].marked = false;

		RalteNex.IntVector2 current = new RalteNex.IntVector2(targetTile.tileX, targetTile.tileY);
		m.map[current.x, current.y].value = 0;
		m.map[current.x, current.y].marked = true;
		m.queue.Enqueue(current);
		while (m.queue.Count != 0)
		{
			current = m.queue.Dequeue();
			int currentValue = m.map[current.x, current.y].value;

			if (currentValue > 0)
			{
				FieldTile tile = targetTile.field.GetTileAtIndex(current.x, current.y);
				CreatureStack t = tile.creature;
				// The centre is skipped because its distance is 0; the other tiles are hit if
				// their creature is allied with the original target.
				if (t != null && BattleScene.current.IsAlly(stack, creaturePlayer, t, t.player))
					t.TakeActionDamage(owner, this, splashDamage, FixMath.NET.Fix64.One, animationSequence);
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

		scene.ReleaseUtilityMap(m);
	}
}
