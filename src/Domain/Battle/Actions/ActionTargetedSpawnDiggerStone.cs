/*
 * Spawns like its base class, but sets the new stack's hit points and maximum hit points to
 * spawnHitPointsBonus times the owner's count.
 */
using UnityEngine;
using RalteNex;

public class ActionTargetedSpawnDiggerStone : ActionTargetedSpawn
{
	public int spawnHitPointsBonus = 0;
	public ActionTargetedSpawnDiggerStone()
	{
	}


	/// <summary>
	/// Repeats the spawn flow of the base class, with the hit point settings added.
	/// </summary>
	protected override void Apply(FieldTile target)
	{
		var count = this.GetCount(target);
		if (count <= 0)
			return;

		FieldTile tile = this.targetTile;
		var m = this.GetCreature(target);
		if (!tile.IsFreeForCreature(m))
		{
			UtilityMap map = BattleScene.current.AcquireUtilityMap();
			map.map[tile.tileX, tile.tileY].marked = true;
			map.queue.Enqueue(tile.index);
			FieldTile[,] tiles = BattleScene.current.field.tiles;
			// This search loop runs until tile is free, and it marks each neighbour before testing
			// it, so the first free tile in breadth order is picked.
			while (map.queue.Count > 0 && !tile.IsFreeForCreature(m))
			{
				RalteNex.IntVector2 i = map.queue.Dequeue();
				FieldTile tile2 = tiles[i.x, i.y];
				foreach (FieldTile tile3 in tile2)
					if (!map.map[tile3.tileX, tile3.tileY].marked)
					{
						map.map[tile3.tileX, tile3.tileY].marked = true;
						if (tile3.IsFreeForCreature(m))
						{
							tile = tile3;
							break;
						}
						map.queue.Enqueue(tile3.index);
					}
			}

			BattleScene.current.ReleaseUtilityMap(map);
		}

		if (!tile.IsFreeForCreature(m))
			return;

		var prevStack = this._stack;
		if (prevStack && !prevStack.isDead)
			prevStack.Die(this.animationSequence, this, null, this.player, ActionDamageFlags.None);

		var actualPlayer = this.side == PlayerSide.Neutral ? BattleScene.current.neutralPlayer : this.player;

		if (!actualPlayer) actualPlayer = this.player;

		this._stack = BattleScene.current.InstantiateCreature(
			m, actualPlayer, tile, count, (c) =>
			{
				// The creation callback sets the maximum hit points from owner.count while the
				// creature is being built.
				c.attributes.maxHitPoints = spawnHitPointsBonus * owner.count;
			}, this.summonSkipTurn);
		this._stack.isSummoned = this.markSummoned;
		this._stack.creature.Look(this.owner.creature.isLookingLeft);
		this._opaque = this._stack.creature.opaque;
		this._opaque.opacity = 0f;
		this._finishedAnimating = false;

		// After creation, both hit points and maximum hit points are set again: a bonus of 15 with
		// 4 owners gives 60 for each.
		if (owner != null)
		{
			this._stack.hitPoints = spawnHitPointsBonus * owner.count;
			this._stack.creature.attributes.maxHitPoints = spawnHitPointsBonus * owner.count;
		}

		this.OnSuccess(target);

		this.animationSequence.Play(this);
	}
}
