/*
 * Places a chest holding a coin reward on the battlefield and fades it in. Apply asks the subclass
 * for the reward, searches outward from targetTile for a tile free for the chest, places an
 * instance there, optionally mirrors it to face like the owner, and registers the class itself as
 * an animation on the action's sequence. That animation's Play starts the AnimateOpacity
 * coroutine, whose completion sets the flag that IAnimation.isFinished reports.
 */
using FixMath.NET;
using RalteNex;
using System.Collections;

public abstract class ActionChestBase : LegacyCreatureAction, IAnimation
{
	public Chest chestPrototype;
	public bool orientAsOwner;
	public bool animateOpacity = true;
	public bool waitForTextures = true;

	private bool _finishedAnimating;
	private IPPOpaque _opaque;

	protected abstract bool GetReward(out int coins);

	protected override void Apply(FieldTile target)
	{
		int reward;

		// A false result from GetReward means no chest is created.
		if (!GetReward(out reward))
		{
			return;
		}

		FieldTile tile = targetTile;

		// Breadth-first search: the start tile is marked and queued, and the tiles enumerated from
		// each dequeued tile are tested. The first unmarked free one ends the search; occupied
		// ones are marked and queued.
		if (!tile.IsFreeFor(chestPrototype))
		{
			UtilityMap map = SingletonBehaviour<BattleScene>.current.AcquireUtilityMap();

			map.map[tile.tileX, tile.tileY].marked = true;
			map.queue.Enqueue(tile.index);

			FieldTile[,] tiles = SingletonBehaviour<BattleScene>.current.field.tiles;

			// The loop stops as soon as tile changes or the queue runs out.
			while (map.queue.Count > 0 && tile == targetTile)
			{
				IntVector2 cur = map.queue.Dequeue();
				FieldTile curTile = tiles[cur.x, cur.y];

				foreach (FieldTile neiTile in curTile)
				{
					if (map.map[neiTile.tileX, neiTile.tileY].marked)
					{
						continue;
					}

					if (neiTile.IsFreeFor(chestPrototype))
					{
						tile = neiTile;

						break;
					}

					map.map[neiTile.tileX, neiTile.tileY].marked = true;
					map.queue.Enqueue(neiTile.index);
				}
			}

			// The utility map is returned to the scene once the search ends.
			SingletonBehaviour<BattleScene>.current.ReleaseUtilityMap(map);
		}

		// If no free tile was found, no chest is created.
		if (!tile.IsFreeFor(chestPrototype))
		{
			return;
		}

		Chest chest = (Chest)Instantiate(chestPrototype);

		// A zero reward gives an empty rewards array.
		chest.rewards = reward > 0 ? new BattleReward[] { new BattleReward { gold = reward } } : new BattleReward[0];

		// A chest that cannot be placed is destroyed, so no stray object remains.
		if (!SingletonBehaviour<BattleScene>.current.PlaceObject(chest, tile))
		{
			Destroy(chest.gameObject);

			return;
		}

		// Flips the chest horizontally by negating its X scale when the owner looks left.
		if (orientAsOwner && owner && owner.creature.isLookingLeft)
		{
			var tr = chest.transform;
			var scale = tr.localScale;
			scale.x = -scale.x;
			tr.localScale = scale;
		}

		// The sprite starts fully transparent, and the finished flag is reset before the sequence
		// plays this animation.
		_opaque = chest.sprite;
		_opaque.opacity = 0;
		_finishedAnimating = false;

		animationSequence.Play(this, null, null);
	}

	private IEnumerator AnimateOpacity()
	{
		// Waits at least one frame, then until the texture manager finishes loading.
		if (waitForTextures)
		{
			do
			{
				yield return null;
			}
			while (GlobalSingleton<PPTextureManager>.current.isLoading);
		}

		if (!animateOpacity)
		{
			_opaque.opacity = 1;
		}
		else
		{
			// Opacity rises at 2 per second, so a full fade takes about half a second.
			float step = 2f;

			while (_opaque.opacity < 1)
			{
				yield return null;

				_opaque.opacity += step * UnityEngine.Time.deltaTime;
			}
		}

		// The sprite reference is dropped and the finished flag is set, which ends the animation
		// for the sequence.
		_opaque = null;
		_finishedAnimating = true;
	}

	public override bool CanRetaliate()
	{
		return false;
	}

	public override bool CanProvokeRetaliation(CreatureStack retaliator)
	{
		return false;
	}

	public override int GetDistanceToAct(FieldTile tile, out FieldTile from)
	{
		from = owner != null ? owner.tile : null;

		return 0;
	}

	#region IAnimation implementation

	/// <summary>
	/// Reported to the animation sequence as done once the fade completes.
	/// </summary>
	bool IAnimation.isFinished
	{
		get
		{
			return _finishedAnimating;
		}
	}

	string IAnimation.currentEvent
	{
		get
		{
			return null;
		}
	}

	void IAnimation.SetAnimationSequence(AnimationSequence animationSequence)
	{
	}

	void IAnimation.SetOwner(CreatureStack owner)
	{
	}

	void IAnimation.SetTarget(FieldTile tile)
	{
	}

	void IAnimation.ReleaseAnimationSequence(AnimationSequence animationSequence)
	{
	}

	void IAnimation.Play()
	{
		StartCoroutine("AnimateOpacity");
	}

	/// <summary>
	/// Retain returns the same object and Release does nothing, so no counting takes place.
	/// </summary>
	IAnimation IAnimation.Retain() { return this; }
	IRefCountObject IRefCountObject.Retain() { return this; }
	void IRefCountObject.Release() { }

	void IAnimation.Stop()
	{
	}

	#endregion
}
