/*
 * Builds and queries the battle field. PrepareField sizes the action map from the field,
 * CreatePlayers makes up to three players from the configuration plus a neutral one, and
 * LoadArmies puts every army on tiles and passes each stack through JoinBattle. Distances come
 * from breadth-first searches on pooled UtilityMaps, which RecalculateActionMap turns into the
 * current stack's move, activate and self tiles. Effects are added either as new effects or as
 * cookies on one the stack already has. Forced moves and tile actions are queued during an action
 * and drained afterwards by MovePendingStacks and AnimatePendingTileActions; rewards collect for
 * the battle's end.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using BravelandOnline;
using BravelandOnline.Core;
using LitJson;
using RalteNex;
using UnityEngine;

// The field side of the battle: armies on tiles, sides, distances and paths, effects, objects and tile actions.
public partial class BattleScene
{
	// The army hosts, by PlayerLocation: each holds the slots (CreatureStackBuilderBase) its player's stacks come from.
	public GameObject[] playerHosts;

	/// <summary>
	/// A pool of search maps: AcquireUtilityMap pops one or makes one, ReleaseUtilityMap clears it
	/// and pushes it back, so every acquire needs a release.
	/// </summary>
	readonly Stack<UtilityMap> _utilityMaps = new Stack<UtilityMap>();
	/// <summary>
	/// Rewards added during the battle, summed by GetRewardGold and GetRewardItemResources.
	/// </summary>
	readonly List<BattleReward> _rewards = new List<BattleReward>();
	/// <summary>
	/// Moves queued by AddMoveStackAction, run in order by MovePendingStacks.
	/// </summary>
	readonly List<PendingMove> _pendingMoves = new List<PendingMove>();

	struct PendingMove
	{
		public CreatureStack stack;
		public FieldTile tile;
		public bool useActionPoints;
		public bool animate;
	}

	/// <summary>
	/// Per-tile action types for the current stack, indexed [x, y]; rebuilt by
	/// RecalculateActionMap.
	/// </summary>
	public BattleTile[,] map { get; private set; }
	public int mapWidth { get { return field.tilesWidth; } }
	public int mapHeight { get { return field.tilesHeight; } }

	void PrepareField()
	{
		field.Init(false);
		// Must follow field.Init, since the width and height are read from the field.
		map = new BattleTile[mapWidth, mapHeight];
	}

	void CreatePlayers()
	{
		// Only these three locations can hold a configured player; Center is used for the neutral
		// one.
		foreach (var location in new[] { PlayerLocation.Left, PlayerLocation.Right, PlayerLocation.LeftBottom })
		{
			// Hosts are indexed by the location's enum value; a missing or too short array gives
			// no host and so no player.
			var host = playerHosts != null && playerHosts.Length > (int)location ? playerHosts[(int)location] : null;
			var player = configuration != null && host ? configuration.CreateBattlePlayer(location, host) : null;
			if (!player)
				continue;
			player.location = location;
			player.Configure();
			_players.Add(player);
			// The first Player-side player becomes userPlayer and the first Enemy-side one
			// cpuPlayer; Ally players join with neither role.
			if (player.side == PlayerSide.Player && !userPlayer)
				userPlayer = player;
			else if (player.side == PlayerSide.Enemy && !cpuPlayer)
				cpuPlayer = player;
		}
		// A neutral player is always made, on Center, as a child of the scene.
		neutralPlayer = new GameObject("Neutral").AddComponent<BattlePlayerBase>();
		neutralPlayer.transform.parent = transform;
		neutralPlayer.side = PlayerSide.Neutral;
		neutralPlayer.location = PlayerLocation.Center;
		_players.Add(neutralPlayer);
	}

	void LoadArmies()
	{
		// All armies load first, then placeables and stacks go onto tiles, and only after that
		// does each stack join the battle.
		foreach (var player in _players)
			player.LoadArmy();
		if (placeables)
			field.AssignPlaceables(placeables);
		field.AssignStacks();
		foreach (var player in _players)
		{
			foreach (var stack in player.totalArmy)
				JoinBattle(stack);
		}
	}

	// A stack coming onto the field: it joins the lists, the scripts and the players' effects set it up.
	void JoinBattle(CreatureStack stack)
	{
		// Every stack enters the total list; dead ones stay out of the alive list.
		_totalCreatures.Add(stack);
		if (!stack.isDead)
			_aliveCreatures.Add(stack);
		foreach (var script in scripts)
			script.InitializeCreatureStack(stack);
		foreach (var player in _players)
			player.AddCreatureEffects(stack);
		// Attributes are marked dirty after scripts and players' effects are set up, so they get
		// recomputed with them.
		stack.SetAttributesDirty();
		stack.RefreshEffectIndication();
	}

	public CreatureStack InstantiateCreature(Creature prototype, BattlePlayerBase player, FieldTile tile, int count, System.Action<Creature> ready = null, bool skipTurn = false)
	{
		var creature = Instantiate(prototype);
		// The stack's game object takes the same name.
		creature.name = prototype.metadata.className;
		creature.gameObject.SetActive(true);
		var stack = new GameObject(creature.name).AddComponent<CreatureStack>();
		creature.transform.parent = stack.transform;
		creature.transform.localPosition = Vector3.zero;
		stack.creature = creature;
		stack.count = count;
		// The ready callback can change the creature before it joins a player and the field.
		if (ready != null)
			ready(creature);
		player.AddCreature(stack);
		field.AssignStackToTile(stack, tile);
		stack.skipTurn = skipTurn;
		JoinBattle(stack);
		// A stack made once rounds have begun joins the current initiative line and can act this
		// round; before the first round Round fills the line itself.
		if (currentRound > 0)
			_initiativeLine.Add(stack);
		return stack;
	}

	public bool PlaceObject(Placeable placeable, FieldTile tile)
	{
		// Nothing is placed when there is no tile or the tile isn't free for the object.
		if (!tile || !tile.IsFreeFor(placeable))
			return false;
		if (placeables)
			placeable.transform.parent = placeables;
		field.AssignPlaceable(placeable, tile);
		return true;
	}

	public void SetCreatureDead(CreatureStack stack)
	{
		// Only the alive list changes; the stack stays in the total list.
		_aliveCreatures.Remove(stack);
	}

	public void SetCreatureAlive(CreatureStack stack)
	{
		// Guarded so a stack can't be listed twice.
		if (!_aliveCreatures.Contains(stack))
			_aliveCreatures.Add(stack);
	}

	// Player and Ally are one side; a berserk stack is everyone's enemy.
	public bool IsEnemy(CreatureStack a, BattlePlayerBase aPlayer, CreatureStack b, BattlePlayerBase bPlayer = null)
	{
		// A stack is never its own enemy, even when berserk.
		if (a && a == b)
			return false;
		if (IsBerserk(a) || IsBerserk(b))
			return true;
		// An explicit player wins over the stack's own; with neither the side counts as Neutral,
		// so two such sides are one team.
		return Team(aPlayer ? aPlayer : a ? a.player : null) != Team(bPlayer ? bPlayer : b ? b.player : null);
	}

	public bool IsAlly(CreatureStack a, BattlePlayerBase aPlayer, CreatureStack b, BattlePlayerBase bPlayer = null)
	{
		if (a && a == b)
			return true;
		if (IsBerserk(a) || IsBerserk(b))
			return false;
		// Mirrors IsEnemy: a berserk stack has no allies but itself.
		return Team(aPlayer ? aPlayer : a ? a.player : null) == Team(bPlayer ? bPlayer : b ? b.player : null);
	}

	static bool IsBerserk(CreatureStack stack)
	{
		// A dead stack never counts as berserk.
		return stack && !stack.isDead && stack.GetEffectiveAttributes().custom.Bool(CreatureAttributes.Berserk);
	}

	static PlayerSide Team(BattlePlayerBase player)
	{
		var side = player ? player.side : PlayerSide.Neutral;
		// Ally folds into Player, so the two compare equal.
		return side == PlayerSide.Ally ? PlayerSide.Player : side;
	}

	// Steps between two tiles: straight on the hex grid, or along the way the stack can walk when one is given (int.MaxValue: no way).
	public int GetDistance(int x0, int y0, int x1, int y1, CreatureStack stack = null)
	{
		if (!stack)
		{
			int dx = x1 - x0, dy = y1 - y0;
			// Axial hex distance: (0,0) to (2,1) gives (2 + 1 + 1) / 2 = 2, and to (1,-1) gives (1
			// + 1 + 2) / 2 = 2.
			return (Mathf.Abs(dx) + Mathf.Abs(dy) + Mathf.Abs(dx - dy)) / 2;
		}
		IntVector2 last;
		// With a stack, the walking search is used and its entry tile is dropped.
		return GetDistance(new IntVector2(x0, y0), new IntVector2(x1, y1), out last, stack);
	}

	public int GetDistance(IntVector2 from, IntVector2 to, CreatureStack stack = null)
	{
		return GetDistance(from.x, from.y, to.x, to.y, stack);
	}

	// The walking distance to a tile (which may itself be taken) and the tile the way enters it from.
	public int GetDistance(IntVector2 from, IntVector2 to, out IntVector2 last, CreatureStack stack)
	{
		last = from;
		// The same tile is 0 steps, and the entry tile stays the start.
		if (from == to)
			return 0;
		var utility = AcquireUtilityMap();
		utility.map[from.x, from.y].marked = true;
		utility.queue.Enqueue(from);
		int result = int.MaxValue;
		// Breadth-first search, so the first time the target is reached is along a shortest way.
		while (utility.queue.Count > 0 && result == int.MaxValue)
		{
			var point = utility.queue.Dequeue();
			foreach (var direction in Utilities.Directions)
			{
				var next = point + direction;
				var tile = field.GetTileAtIndex(next);
				// Tiles off the field and tiles already visited are skipped.
				if (!tile || utility.map[next.x, next.y].marked)
					continue;
				// The target is checked before passability, so a taken target tile, such as an
				// enemy's, still gets a distance: its entry tile's steps plus one.
				if (next == to)
				{
					last = point;
					result = utility.map[point.x, point.y].value + 1;
					// The break leaves the direction loop, and a result other than int.MaxValue
					// ends the while.
					break;
				}
				// Without a stack every tile is passable.
				if (stack && !stack.creature.CanPassThroughTile(tile))
					continue;
				utility.map[next.x, next.y].marked = true;
				utility.map[next.x, next.y].value = utility.map[point.x, point.y].value + 1;
				utility.queue.Enqueue(next);
			}
		}
		// Released on every path, no way found included.
		ReleaseUtilityMap(utility);
		return result;
	}

	// The walking distance to (x1, y1), and in (x, y) the farthest free tile on the way within the range.
	public int GetDistance(int x0, int y0, int x1, int y1, int range, out int x, out int y, CreatureStack stack)
	{
		x = x1;
		y = y1;
		int distance = GetDistance(x0, y0, x1, y1, stack);
		// When a way exists but no free tile on it lies within range, the out point falls back to
		// the start.
		if (distance != int.MaxValue && TrimPath(stack, ref x, ref y, range) == 0)
		{
			x = x0;
			y = y0;
		}
		return distance;
	}

	// Marks every tile the stack can walk to from (x0, y0) with its distance.
	public void MarkDistance(UtilityMap utility, int x0, int y0, CreatureStack stack)
	{
		// The stack must be set: it is used below with no check.
		utility.map[x0, y0].marked = true;
		utility.map[x0, y0].value = 0;
		utility.queue.Enqueue(new IntVector2(x0, y0));
		while (utility.queue.Count > 0)
		{
			var point = utility.queue.Dequeue();
			foreach (var direction in Utilities.Directions)
			{
				var next = point + direction;
				var tile = field.GetTileAtIndex(next);
				// Impassable tiles stay unmarked, so RecalculateActionMap never sees them as
				// reachable.
				if (!tile || utility.map[next.x, next.y].marked || !stack.creature.CanPassThroughTile(tile))
					continue;
				utility.map[next.x, next.y].marked = true;
				utility.map[next.x, next.y].value = utility.map[point.x, point.y].value + 1;
				utility.queue.Enqueue(next);
			}
		}
	}

	// Cuts the way to (x, y) to the farthest free tile on it within the points; returns that tile's distance (0: none).
	public int TrimPath(CreatureStack stack, ref int x, ref int y, int points)
	{
		var start = stack.tile.index;
		var path = new List<IntVector2>();
		var point = new IntVector2(x, y);
		// Walks back from the target, each step running a full search for the entry tile of a
		// shortest way, so path holds the target first and the tile next to the start last.
		while (point != start)
		{
			path.Add(point);
			IntVector2 last;
			// No way to any point on the path gives 0.
			if (GetDistance(start, point, out last, stack) == int.MaxValue)
				return 0;
			point = last;
		}
		for (int i = 0; i < path.Count; i++)
		{
			// path[i] lies path.Count - i steps out: with path [target, B, A] the target is 3, B
			// is 2 and A is 1.
			int distance = path.Count - i;
			// The first free tile within points, counting from the target, wins; with 2 points and
			// the target taken, B is chosen.
			if (distance <= points && field.GetTileAtIndex(path[i]).IsFreeFor(stack))
			{
				x = path[i].x;
				y = path[i].y;
				return distance;
			}
		}
		return 0;
	}

	public UtilityMap AcquireUtilityMap()
	{
		// A pooled map keeps the size it was made with.
		return _utilityMaps.Count > 0 ? _utilityMaps.Pop() : new UtilityMap(mapWidth, mapHeight);
	}

	public void ReleaseUtilityMap(UtilityMap utility)
	{
		utility.Clear();
		_utilityMaps.Push(utility);
	}

	// Where the current stack can go and act: its tile, tiles to move to, objects to activate.
	public void RecalculateActionMap()
	{
		// Every tile is reset first; with no living current stack the map stays all default.
		System.Array.Clear(map, 0, map.Length);
		var stack = currentStack;
		if (!stack || stack.isDead)
			return;
		int points = stack.GetActionPoints();
		var utility = AcquireUtilityMap();
		MarkDistance(utility, stack.tile.tileX, stack.tile.tileY, stack);
		foreach (var tile in field)
		{
			var value = utility.map[tile.tileX, tile.tileY];
			var activatable = tile.GetActivatable();
			var type = BattleTileType.None;
			if (tile == stack.tile)
				type = BattleTileType.Self;
			else if (value.marked && value.value <= points && tile.IsFreeFor(stack))
				type = value.value < points ? BattleTileType.Move : BattleTileType.MoveLast;
			if (activatable && activatable.markAsTarget && type != BattleTileType.Self)
			{
				IntVector2 last;
				// The walking distance to the object's tile, which may itself be taken.
				int distance = GetDistance(stack.tile.index, tile.index, out last, stack);
				// distance - 1 < points means distance <= points: with 3 points an object 3 steps
				// away counts and one 4 away doesn't; a tile also open for moving becomes
				// MoveActivate.
				if (distance > 0 && distance - 1 < points)
					type = type == BattleTileType.None ? BattleTileType.Activate : BattleTileType.MoveActivate;
			}
			map[tile.tileX, tile.tileY].type = type;
		}
		ReleaseUtilityMap(utility);
	}

	// Puts the living stacks back on their tiles, facing their usual way.
	public void RealignStacks()
	{
		foreach (var stack in _aliveCreatures)
		{
			if (!stack.tile)
				continue;
			stack.SetPosition(stack.tile.transform.position);
			stack.creature.LookDefault();
		}
	}

	public void DebugMap()
	{
		var text = new StringBuilder();
		// Rows are printed from the highest y down, each tile as its type's number.
		for (int y = mapHeight - 1; y >= 0; y--)
		{
			for (int x = 0; x < mapWidth; x++)
				text.Append((int)map[x, y].type);
			text.AppendLine();
		}
		Debug.Log(text.ToString());
	}

	// Applies an effect to a stack: a new effect, or one more application (cookie) of the one it has.
	public CreatureStackEffect AddEffect(ICreatureStackEffectBuilder builder, BattlePlayerBase player, CreatureStack target, int count, AnimationSequence animationSequence)
	{
		// Null for no builder, a missing or dead target, a count of 0 or less, or a target the
		// builder can't affect.
		if (builder == null || !target || target.isDead || count <= 0 || !builder.CanAffect(target))
			return null;
		var effectBuilder = builder as CreatureStackEffectBuilder;
		// The target's effects can block only a builder of this concrete type; other builders skip
		// the check.
		if (effectBuilder && target.hasEffects)
		{
			foreach (var other in target.effects)
			{
				if (other.CheckIncomingEffect(effectBuilder) != ActionFilterTargetReason.None)
					return null;
			}
		}
		var effect = builder.CreateEffect();
		// Effects are matched by id: a second application reuses the effect already there and
		// drops the new one, so Activate runs once.
		var existing = target.FindEffect(effect.id);
		if (existing != null)
		{
			effect = existing;
		}
		else
		{
			target.AddEffectToList(effect);
			effect.Activate();
		}
		// The cookie carries the applying player and the count; a builder with no cookie only adds
		// or reuses the effect.
		var cookie = builder.CreateEffectCookie();
		if (cookie != null)
		{
			cookie.player = player;
			cookie.count = count;
			effect.AddCookie(cookie);
		}
		target.SetAttributesDirty();
		target.RefreshEffectIndication();
		return effect;
	}

	public void RemoveEffect(CreatureStackEffect effect)
	{
		var target = effect != null ? effect.target : null;
		// Nothing happens unless the effect was in its target's list, so removing it twice
		// deactivates it once.
		if (!target || target.effects == null || !target.effects.Remove(effect))
			return;
		effect.Deactivate();
		target.SetAttributesDirty();
		target.RefreshEffectIndication();
	}

	public bool RemoveEffects(CreatureStack stack, System.Predicate<CreatureStackEffect> match)
	{
		if (!stack || !stack.hasEffects)
			return false;
		bool removed = false;
		// Copied to an array, since RemoveEffect changes the list during the loop.
		foreach (var effect in stack.effects.ToArray())
		{
			if (!match(effect))
				continue;
			RemoveEffect(effect);
			removed = true;
		}
		return removed;
	}

	public void RemoveCastedEffects(CreatureStack stack)
	{
		// A bit test, so effects with other flags besides Casted are removed too.
		RemoveEffects(stack, e => (e.type & CreatureStackEffectType.Casted) != 0);
	}

	// What the stack's tile does to it: traps and other objects under it are activated.
	public void AnimateTileActions(CreatureStack stack, AnimationSequence animationSequence)
	{
		if (!stack || stack.isDead || !stack.tile)
			return;
		// Copied, since an activated object may change the tile's placeables.
		foreach (var placeable in new List<Placeable>(stack.tile.placeables))
		{
			var activatable = placeable as Activatable;
			var logic = activatable ? activatable.Activate(animationSequence, stack) : null;
			// Only activatables act, and a null logic leaves nothing to animate.
			if (logic == null)
				continue;
			var animation = EnumeratorAnimation.Acquire(logic);
			// The sequence watches the animation, so a caller waiting on the sequence waits for it
			// too.
			animationSequence.Monitor(animation);
			animation.Release();
			StartCoroutine(animation);
		}
	}

	// A stack driven off to a tile (a scared one, say) once the current action is over: walking there, or put there.
	public void AddMoveStackAction(CreatureStack stack, FieldTile tile, bool useActionPoints, bool animate)
	{
		_pendingMoves.Add(new PendingMove { stack = stack, tile = tile, useActionPoints = useActionPoints, animate = animate });
	}

	IEnumerator MovePendingStacks()
	{
		while (_pendingMoves.Count > 0)
		{
			// First in, first out; moves queued while one runs are handled in the same loop.
			var move = _pendingMoves[0];
			var stack = move.stack;
			var tile = move.tile;
			_pendingMoves.RemoveAt(0);
			// Dropped when the stack died or the tile is no longer free by the time it runs.
			if (!stack || stack.isDead || !tile.IsFreeFor(stack))
				continue;
			if (!move.animate)
			{
				// Put straight on the tile, with its tile actions queued for
				// AnimatePendingTileActions.
				tile.AttachStack(stack);
				field.AssignStackToTile(stack, tile);
				AddAnimateTileActionsAction(stack);
				continue;
			}
			// MoveToTileState moves the current stack to the decision's tile, so both are swapped
			// for this stack and restored afterwards.
			var current = currentStack;
			var currentDecision = _decision;
			currentStack = stack;
			_decision = BattleDecision.Move(tile.index);
			yield return new MoveToTileState { scene = this, useActionPoints = move.useActionPoints }.Logic(false);
			currentStack = current;
			_decision = currentDecision;
		}
	}

	public void AddAnimateTileActionsAction(CreatureStack stack)
	{
		// Each stack is queued at most once.
		if (!_pendingTileActions.Contains(stack))
			_pendingTileActions.Add(stack);
	}

	IEnumerator AnimatePendingTileActions()
	{
		while (_pendingTileActions.Count > 0)
		{
			var stack = _pendingTileActions[0];
			_pendingTileActions.RemoveAt(0);
			var animationSequence = AnimationSequence.Acquire();
			AnimateTileActions(stack, animationSequence);
			while (!animationSequence.CheckFinished())
				yield return null;
			animationSequence.Release();
		}
	}

	public void OnCreatureDamage(CreatureStack target, ActionBase action, CreatureStack attacker, bool critical, AnimationSequence animationSequence)
	{
		// The target's player hears of the damage taken; the dealer is the attacker's player, or
		// the action's player when there is no attacker.
		target.player.OnCreatureDamageTaken(target, action, attacker, critical, animationSequence);
		var dealer = attacker ? attacker.player : action ? action.player : null;
		if (dealer)
			dealer.OnCreatureDamageDealt(attacker, action, target, critical, animationSequence);
	}

	// One more action for the current stack in this turn.
	public void AddCreatureAction()
	{
		// Spent in PerformAction instead of ending the turn.
		_extraActions++;
	}

	public void AddReward(BattleReward reward)
	{
		_rewards.Add(reward);
	}

	public int GetRewardGold()
	{
		int gold = 0;
		foreach (var reward in _rewards)
			gold += reward.gold;
		return gold;
	}

	public List<ItemResource> GetRewardItemResources()
	{
		var result = new List<ItemResource>();
		foreach (var reward in _rewards)
		{
			var itemResource = reward.itemResource;
			// Entries without an id or with no amount are skipped.
			if (string.IsNullOrEmpty(itemResource.id) || itemResource.amount <= 0)
				continue;
			int index = result.FindIndex(r => r.id == itemResource.id);
			if (index < 0)
				result.Add(itemResource);
			else
				result[index] = new ItemResource(itemResource.id, result[index].amount + itemResource.amount);
		}
		return result;
	}
}
