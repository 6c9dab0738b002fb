/*
 * Describes one choice as plain data: its kind, an optional tile, a special-action index and a
 * spell name. Factory members build each kind. GetAction and GetTarget resolve a decision against
 * the scene's current stack, current player and field. Verify checks that it can be carried out
 * now, and WriteJson and ReadJson carry it through JSON.
 */
using LitJson;
using RalteNex;

/// <summary>
/// A decision for the current creature: what to do and where
/// </summary>
public struct BattleDecision
{
	public BattleDecisionType type;
	/// <summary>
	/// Null means no tile; a SpellAction may have none.
	/// </summary>
	public IntVector2? target;
	/// <summary>
	/// Only SpecialAction uses and writes this.
	/// </summary>
	public int index;
	public string name;

	/// <summary>
	/// None has every field at its default value.
	/// </summary>
	public static readonly BattleDecision None = new BattleDecision();
	public static readonly BattleDecision Wait = new BattleDecision { type = BattleDecisionType.Wait };
	public static readonly BattleDecision Defend = new BattleDecision { type = BattleDecisionType.Defend };
	/// <summary>
	/// EndTurn uses the Skip type and Lose uses CancelBattle, so the names differ.
	/// </summary>
	public static readonly BattleDecision EndTurn = new BattleDecision { type = BattleDecisionType.Skip };
	public static readonly BattleDecision Exit = new BattleDecision { type = BattleDecisionType.Exit };
	public static readonly BattleDecision Lose = new BattleDecision { type = BattleDecisionType.CancelBattle };
	public static readonly BattleDecision Nop = new BattleDecision { type = BattleDecisionType.Nop };

	public static BattleDecision Move(IntVector2 tile)
	{
		return new BattleDecision { type = BattleDecisionType.Move, target = tile };
	}

	public static BattleDecision DefaultAction(IntVector2 tile)
	{
		return new BattleDecision { type = BattleDecisionType.DefaultAction, target = tile };
	}

	public static BattleDecision SpecialAction(int index, IntVector2 tile)
	{
		return new BattleDecision { type = BattleDecisionType.SpecialAction, index = index, target = tile };
	}

	public static BattleDecision SpellAction(string name, IntVector2? tile = null)
	{
		return new BattleDecision { type = BattleDecisionType.SpellAction, name = name, target = tile };
	}

	public static BattleDecision Activate(IntVector2 tile)
	{
		return new BattleDecision { type = BattleDecisionType.Activate, target = tile };
	}

	/// <summary>
	/// Only the three action kinds resolve to an action; every other type gives null.
	/// </summary>
	public ActionBase GetAction(BattleScene scene)
	{
		var stack = scene.currentStack;
		switch (type)
		{
			case BattleDecisionType.DefaultAction:
				return stack ? stack.creature.GetDefaultAction() : null;
			case BattleDecisionType.SpecialAction:
				var specials = stack ? stack.creature.specialActions : null;
				// An index out of range gives null rather than throwing.
				return specials != null && index >= 0 && index < specials.Length ? specials[index] : null;
			case BattleDecisionType.SpellAction:
				// Spells are looked up by name on the current player, not on the stack.
				return scene.currentPlayer ? scene.currentPlayer.FindSpell(name) : null;
		}
		return null;
	}

	public FieldTile GetTarget(BattleScene scene)
	{
		return target.HasValue ? scene.field.GetTileAtIndex(target.Value) : null;
	}

	/// <summary>
	/// Whether the current creature can carry the decision out now
	/// </summary>
	public bool Verify(BattleScene scene)
	{
		var stack = scene.currentStack;
		var tile = GetTarget(scene);
		switch (type)
		{
			case BattleDecisionType.None:
				return false;
			case BattleDecisionType.Move:
				if (tile == null || !tile.IsFreeFor(stack))
					return false;
				// A negative distance counts as unreachable. The distance must not exceed the
				// action points: with 3 points, distance 3 passes and 4 fails.
				var distance = scene.GetDistance(stack.tile.index, tile.index, stack);
				return distance >= 0 && distance <= stack.GetActionPoints();
			case BattleDecisionType.Activate:
				return tile != null && tile.GetActivatable() != null;
			case BattleDecisionType.DefaultAction:
			case BattleDecisionType.SpecialAction:
			case BattleDecisionType.SpellAction:
				var action = GetAction(scene);
				if (action == null)
					return false;
				// The state is refreshed before IsAvailable so availability reflects the scene as
				// it is now.
				action.UpdateState();
				if (!action.IsAvailable())
					return false;
				var spell = action as Spell;
				// Spells must also pass the player's own availability check.
				if (spell != null && !scene.currentPlayer.CheckSpellAvailable(spell))
					return false;
				// Without a tile, only a spell that needs no targeting passes. Default and special
				// actions always need a tile, which CanTarget then checks.
				return tile == null ? spell != null && !spell.RequiresTargeting() : action.CanTarget(tile);
		}
		// The remaining types, such as Wait, Defend, Skip and Exit, always pass.
		return true;
	}

	public void WriteJson(JObject obj)
	{
		// The type is stored by enum name, and ReadJson parses it back by name. Renaming a member
		// breaks stored decisions.
		obj["type"] = type.ToString();
		// The presence of x is what ReadJson uses to restore target.
		if (target.HasValue)
		{
			obj["x"] = target.Value.x;
			obj["y"] = target.Value.y;
		}
		if (type == BattleDecisionType.SpecialAction)
			obj["index"] = index;
		if (!string.IsNullOrEmpty(name))
			obj["name"] = name;
	}

	public static BattleDecision ReadJson(JValue obj)
	{
		// Enum.Parse throws when the stored type name is not a member.
		var decision = new BattleDecision
		{
			type = (BattleDecisionType)System.Enum.Parse(typeof(BattleDecisionType), obj.String("type")),
			index = obj.Int("index"),
			name = obj.String("name"),
		};
		if (obj.Value("x") != null)
			decision.target = new IntVector2(obj.Int("x"), obj.Int("y"));
		return decision;
	}
}
