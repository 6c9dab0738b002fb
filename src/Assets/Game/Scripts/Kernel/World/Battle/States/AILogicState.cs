/*
 * Chooses and carries out the turn of a computer-controlled creature stack in battle. Decide
 * stores the mover, its attributes, action points, default action and hostile stacks in fields,
 * then fills _possibleActions with weighted candidates: the default-attack target, each usable
 * special ability, a player spell, a ranged escape, Wait and Defend. One candidate is drawn at
 * random in proportion to its priority. ProcessAction turns the chosen candidate into scene
 * decisions, issuing a move first when needed and suspending between steps. Logic keeps that
 * enumerator across calls, so a move-then-attack finishes over two calls. The scoring helpers read
 * the fields Decide sets, so they only give sensible results while Decide is running.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BravelandOnline;
using BravelandOnline.Core;
using FixMath.NET;
using LitJson;
using RalteNex;
using UnityEngine;
using PPDebug = BravelandOnline.PPDebug;

public class AILogicState : BattleStateBase
{
	/// <summary>
	/// Single shared instance. All working lists and per-decision fields live on it, so only one
	/// decision can be in progress at a time.
	/// </summary>
	public static readonly AILogicState instance = new AILogicState();
	
	/// <summary>
	/// When this key is present in the mover's scriptData, Decide removes it and returns a forced
	/// Defend, so the flag lasts exactly one turn.
	/// </summary>
	public const string DefendOnceKey = "defendOnce";
	
	/// <summary>
	/// Turns on Debug.Log traces and PPDebug tile labels in every scoring step, including per-tile
	/// score vectors in DecideRangedEscape.
	/// </summary>
	public static bool debugAI;
	/// <summary>
	/// Counter compared with _currentReset on each Logic call. Any change throws away the
	/// in-progress enumerator and the escape flag, just as a new creature would.
	/// </summary>
	public static int reset;

	/// <summary>
	/// Weighted target pool. Logic clears it before each decision; DecideFairyTarget and the
	/// buff-target finders clear and refill it for their own draws.
	/// </summary>
	private List<PossibleTarget> _possibleTargets = new List<PossibleTarget>();
	/// <summary>
	/// Candidates for the current decision. Logic clears the list before calling Decide, which only
	/// appends to it and removes from it.
	/// </summary>
	private List<PossibleAction> _possibleActions = new List<PossibleAction>();
	/// <summary>
	/// Spell candidates built and cleared inside DecideSpell; at most one of them is copied into
	/// _possibleActions.
	/// </summary>
	private List<PossibleAction> _possibleSpells = new List<PossibleAction>();
	private CreatureStack _mover;
	private int _moverActionPoints;
	private CreatureAttributes _moverAttributes;
	private List<CreatureStack> _enemies;
	/// <summary>
	/// Six-entry score vector of the tile DecideRangedEscape is looking at. It is compared entry by
	/// entry against _bestV.
	/// </summary>
	private int[] _v = new int[6];
	/// <summary>
	/// Best score vector found so far by DecideRangedEscape. It is copied from _v whenever a tile
	/// wins, and also feeds the debug string.
	/// </summary>
	private int[] _bestV = new int[6];
	/// <summary>
	/// Default action of the mover, cached at the start of Decide and used by the target scoring
	/// and by the specials that compare against a plain attack.
	/// </summary>
	private ActionBase _defaultAction;
	/// <summary>
	/// Set in Decide by a random roll. When false, the Wait candidate DecideOffensive adds for an
	/// out-of-reach target gets priority 0.
	/// </summary>
	private bool _wait;
	/// <summary>
	/// Enumerator from ProcessAction, kept between Logic calls so a move issued on one call can be
	/// followed by the attack on the next.
	/// </summary>
	private IEnumerator _logic;
	/// <summary>
	/// Set once an Escape candidate has been processed and cleared only for a new creature or a
	/// reset. It stops further escapes in Decide and enables the wait-for-approach check in
	/// ProcessAction.
	/// </summary>
	private bool _escaped;
	/// <summary>
	/// Reset to true at each Decide. The teleport and jump helpers clear it so that Decide does not
	/// add a second, walking escape on top of theirs.
	/// </summary>
	private bool _decideEscape;
	/// <summary>
	/// Optional injected random source; when null, the random property falls back to
	/// DefaultRandom.instance.
	/// </summary>
	private IRandom _random;

	/// <summary>
	/// Sentinel that ProcessAction yields after a pure move with no target. Logic then drops the
	/// enumerator and runs a fresh Decide from the new tile within the same call.
	/// </summary>
	private static readonly object marker = new object();
	/// <summary>
	/// Last value of reset that this instance saw. A mismatch with the static counter triggers a
	/// state wipe in Logic.
	/// </summary>
	private int _currentReset;
	/// <summary>
	/// Scratch list for the helpers that pick uniformly among valid tiles. Each of them clears it
	/// after drawing, so it is empty again at the next helper.
	/// </summary>
	private List<FieldTile> _utilityList = new List<FieldTile>(10);
	
	/// <summary>
	/// Random source used by every weighted or uniform draw in this class. Assigning null restores
	/// the default source.
	/// </summary>
	public IRandom random
	{
		get
		{
			return _random ?? DefaultRandom.instance;
		}
		set
		{ 
			_random = value;
		}
	}
	
	/// <summary>
	/// Runs one step of the current decision each time it is called. It may run a fresh Decide plus
	/// ProcessAction, or resume a suspended ProcessAction after its move. All the work happens
	/// during the first MoveNext; the method itself never suspends.
	/// </summary>
	public override IEnumerator Logic(bool newCreature)
	{
		// A new creature or a bumped reset counter discards any half-finished action and the
		// escape memory, so nothing carries over to a different turn.
		if(newCreature || _currentReset != reset)
		{
			_currentReset = reset;
			_logic = null;
			_escaped = false;
			if(debugAI)
			{
				PPDebug.ClearLabels();
			}
		}
		while(true)
		{
			// Only when no action is in progress: clear the candidate lists, decide, and wrap the
			// choice in a fresh ProcessAction enumerator.
			if(_logic == null)
			{
				_possibleTargets.Clear();
				_possibleActions.Clear();
				
				if(debugAI)
				{
					PPDebug.AppendLabel("me", scene.currentStack.tile.transform);
				}
				_logic = ProcessAction(Decide());
			}
			// There are three outcomes. MoveNext false means the action finished, so the next call
			// decides anew. A null Current means a Move was issued and the enumerator is kept for
			// the next call. A non-null Current is the marker, which forces an immediate new
			// decision in this same call.
			if(!_logic.MoveNext())
			{
				_logic = null;
			}
			else if(_logic.Current != null)
			{
				_logic = null;
				continue;
			}
			break;
		}
		yield break;
	}

	/// <summary>
	/// Fallback used whenever the planned action cannot be carried out. A stack already marked as
	/// waiting gets Defend instead of another Wait.
	/// </summary>
	void Skip()
	{
		if(scene.currentStack.isWaiting)
		{
			scene.SetDecision(BattleDecision.Defend);
		}
		else
		{
			scene.SetDecision(BattleDecision.Wait);
		}
	}

	/// <summary>
	/// Turns a chosen candidate into scene decisions. Wait, Defend and Spell are issued at once. A
	/// moveTo is trimmed to reachable range and issued as a Move, suspending with yield null so the
	/// next Logic call continues with the attack. Any failed check falls back to Skip.
	/// </summary>
	private IEnumerator ProcessAction(PossibleAction action)
	{
		if(debugAI)
		{
			Debug.Log("Action: " + action);
		}
		// The escape flag is set before the move is carried out. An Escape candidate has no
		// target, so it goes through the move branch below and ends with the marker.
		if(action.special == PossibleActionSpecial.Escape)
		{
			_escaped = true;
		}
		if(action.special == PossibleActionSpecial.Wait)
		{
			scene.SetDecision(BattleDecision.Wait);
			yield break;
		}
		if(action.special == PossibleActionSpecial.Defend)
		{
			scene.SetDecision(BattleDecision.Defend);
			yield break;
		}
		if(action.special == PossibleActionSpecial.Spell)
		{
			// The spell decision carries the spell's class name and the target tile index, or null
			// for untargeted spells such as the random-target rain.
			scene.SetDecision(BattleDecision.SpellAction(action.action.className, action.target ? (IntVector2?)action.target.index : null));
			yield break;
		}
		// Records whether the candidate asked to move before moveTo is cleared below. A move to
		// the mover's own tile still counts as a move, so it ends with the marker and a new
		// decision rather than a Skip.
		bool move = action.moveTo != null;
		if(action.moveTo == scene.currentStack.tile)
		{
			action.moveTo = null;
		}
		if(action.moveTo != null)
		{
			int moveX = action.moveTo.tileX;
			int moveY = action.moveTo.tileY;
			// TrimPath shortens the destination along the path to what the action points reach and
			// writes the new coordinates back. A positive return is treated as success; anything
			// else abandons the action with Skip.
			if(scene.TrimPath(scene.currentStack, ref moveX, ref moveY, scene.currentStack.GetActionPoints()) > 0)
			{
				action.moveTo = scene.field.GetTileAtIndex(moveX, moveY);
			}
			else
			{
				if(debugAI)
				{
					Debug.Log("trim failed");
					scene.DebugMap();
				}
				Skip();
				yield break;
			}
		}
		if(action.moveTo != null)
		{
			// The trimmed tile may be occupied. In that case the move is not issued and the turn
			// falls back to Wait or Defend.
			if(action.moveTo.IsFreeFor(scene.currentStack))
			{
				scene.SetDecision(BattleDecision.Move(action.moveTo.index));
				// Suspends after the move. The next Logic call resumes here with the stack on its
				// new tile and goes on to the targeting code below.
				yield return null;
			}
			else
			{
				Skip();
				yield break;
			}
		}
		if(action.target == null)
		{
			// A candidate with neither target nor move has nothing to do, so the turn is skipped.
			// A move without a target yields the marker to re-decide from the new position.
			if(!move)
			{
				Skip();
			}
			else
			{
				yield return marker;
			}
		}
		else
		{
			CreatureAction[] spec = scene.currentStack.creature.specialActions;
			ActionBase act;
			bool special;
			// The candidate's action is used only if it is one of the creature's own special
			// actions. Anything else, including a null action, falls back to the default action,
			// so specials are matched by reference identity.
			if(action.action != null && spec != null && System.Array.IndexOf(spec, action.action) >= 0)
			{
				act = action.action;
				special = true;
			}
			else
			{
				act = scene.currentStack.creature.GetDefaultAction();
				special = false;
			}
			// An empty target tile with the default action means walking there. The path is
			// trimmed to the action points, and if trimming fails a Move to the current tile is
			// issued instead.
			if(action.target.creature == null && !special)
			{
				if(action.target.IsFreeFor(scene.currentStack))
				{
					FieldTile walkTarget = action.target;
					int x = walkTarget.tileX;
					int y = walkTarget.tileY;
					if(scene.TrimPath(scene.currentStack, ref x, ref y, scene.currentStack.GetActionPoints()) > 0)
					{
						walkTarget = scene.field.GetTileAtIndex(x, y);
					}
					else
					{
						walkTarget = scene.currentStack.tile;
					}
					if(walkTarget != null)
					{
						scene.SetDecision(BattleDecision.Move(walkTarget.index));
						yield break;
					}
				}
				Skip();
				yield break;
			}
			if(act == null)
			{
				Skip();
				yield break;
			}
			act.UpdateState();
			FieldTile targetTile;
			// GetDistanceToAct returns the steps still needed before the action can be used on the
			// target and the tile to act from. A negative value means the target cannot be
			// reached, which skips the turn.
			int dist = act.GetDistanceToAct(action.target, out targetTile);
			if(dist < 0)
			{
				Skip();
				yield break;
			}
			// After an escape, when a plain attack cannot reach its target this turn, the mover
			// waits if the target appears later in the initiative line. The idea is to let the
			// target approach first. The wait is cancelled when the action can already hit the
			// target from here.
			if(action.special == PossibleActionSpecial.None && _escaped && !scene.currentStack.isWaiting && dist >= scene.currentStack.GetActionPoints())
			{
				bool imWaitingForHim = false;
				IBattleSceneActor actor = action.target.creature;
				if(!actor.isWaitingOrder)
				{
					// The scan starts at index 1, so the first entry of the initiative line is
					// never treated as the awaited target.
					for(int i = 1; i < scene.initiativeLine.Count; i++)
					{
						if(scene.initiativeLine[i] == actor)
						{
							imWaitingForHim = true;
							break;
						}
					}
				}
				if(imWaitingForHim && act.IsAvailable() && act.CanTarget(action.target))
				{
					imWaitingForHim = false;
				}
				if(imWaitingForHim)
				{
					scene.SetDecision(BattleDecision.Wait);
					yield break;
				}
			}
			// When steps are still needed, the mover moves first if the target is reachable this
			// turn, or if the action cannot fire from here. Example: with 4 action points and dist
			// 6, a ranged action that is available and can target fires without moving, while a
			// melee attack that cannot target walks 4 tiles toward targetTile.
			if(dist > 0)
			{
				if(dist < scene.currentStack.GetActionPoints() || !act.IsAvailable() || !act.CanTarget(action.target))
				{
					int x = targetTile.tileX;
					int y = targetTile.tileY;
					if(scene.TrimPath(scene.currentStack, ref x, ref y, scene.currentStack.GetActionPoints()) > 0)
					{
						targetTile = scene.field.GetTileAtIndex(x, y);
					}
					else
					{
						// If trimming fails the Move is issued to the current tile, which keeps
						// the decision sequence intact without changing position.
						targetTile = scene.currentStack.tile;
					}
					scene.SetDecision(BattleDecision.Move(targetTile.index));
					// Suspends after the approach move. The next call re-enters here and issues
					// the attack from the new tile.
					yield return null;
				}
			}
			if(special)
			{
				// Looks up the special action's slot index among _mover's special actions, because
				// the decision encodes specials by index. Null slots are skipped, the last
				// matching slot wins, and 0 is used when nothing matches.
				int index = 0;
				CreatureAction[] specs = _mover.creature.specialActions;
				if(specs != null)
				{
					for(int i=0; i < specs.Length; i++)
					{
						if(!specs[i])
						{
							continue;
						}
						if(specs[i] == act)
						{
							index = i;
						}
					}
				}
				scene.SetDecision(BattleDecision.SpecialAction(index, action.target.index));
			}
			else
			{
				scene.SetDecision(BattleDecision.DefaultAction(action.target.index));
			}
			// The decision is checked against the scene state after setting it. If the check
			// fails, Skip replaces it with Wait or Defend.
			if(scene.decision.Verify(scene))
			{
				yield break;
			}
			Skip();
		}
	}

	/// <summary>
	/// Side checks relative to _mover. They are only meaningful after Decide has set _mover for the
	/// current turn.
	/// </summary>
	private bool IsAlly(CreatureStack stack)
	{
		return scene.IsAlly(_mover, null, stack, null);
	}

	private bool IsEnemy(CreatureStack stack)
	{
		return scene.IsEnemy(_mover, null, stack, null);
	}

	private bool IsPlayerEnemy(BattlePlayerBase player)
	{
		return scene.IsEnemy(_mover, null, null, player);
	}

	/// <summary>
	/// Returns a threat ratio. The denominator sums count × leadership over living stacks that pass
	/// enemyCheck. The numerator adds the same weight for a shooter once per stack it can currently
	/// shoot that IsAlly accepts. Example: two hostile shooters weighted 50 each give a denominator
	/// of 100; if the first can hit two allies and the second one, the numerator is 150 and the
	/// result is 1.5. With no weight at all the result is 1.
	/// </summary>
	private float ComputeRelativeStrength(System.Func<CreatureStack, bool> enemyCheck, System.Func<CreatureStack, bool> allyCheck)
	{
		float ally = 0f;
		float enemy = 0f;
		
		foreach(CreatureStack stack in scene.totalCreatures)
		{
			if(stack.isDead || !enemyCheck(stack))
			{
				continue;
			}
			
			ActionBase defaultAction = stack.creature.GetDefaultAction();
			if(defaultAction == null)
			{
				continue;
			}
			
			// Only shooters add to the numerator, and a shooter adds its full weight again for
			// every ally target, so it can exceed the denominator.
			if(stack.creature.isShooter)
			{
				foreach(ActionTarget target in defaultAction.EnumerateCreatureTargets())
				{
					if(IsAlly(target.stack))
					{
						ally += stack.count * stack.creature.metadata.leadership;
					}
				}
			}
			
			enemy += stack.count * stack.creature.metadata.leadership;
		}
		
		if(enemy > 0f)
		{
			return ally / enemy;
		}
		
		return 1f;
	}

	/// <summary>
	/// Decides between attacking and holding back. Berserk always attacks. The mover also attacks
	/// when any hostile melee stack can already reach an allied shooter, or when hostile shooters
	/// threaten more than 0.2 of the hostile weight. Otherwise it becomes defensive only when the
	/// second ratio exceeds 0.8, and attacks in every other case.
	/// </summary>
	private bool IsOffensive()
	{
		if(_moverAttributes.custom.Bool("berserk"))
		{
			return true;
		}
		
		foreach(CreatureStack stack in scene.totalCreatures)
		{
			if(stack.isDead || !IsEnemy(stack) || stack.creature.isShooter)
			{
				continue;
			}
			
			ActionBase defaultAction = stack.creature.GetDefaultAction();
			if(defaultAction == null)
			{
				continue;
			}
			
			// UpdateState refreshes the enemy action's reach before its targets are listed, so the
			// check reflects the current board.
			defaultAction.UpdateState();
			
			foreach(ActionTarget target in defaultAction.EnumerateCreatureTargets())
			{
				if(IsAlly(target.stack) && target.stack.creature.isShooter)
				{
					return true;
				}
			}
		}

		// Threat of hostile shooters on allies relative to total hostile weight. Example: a
		// weight-50 shooter that can hit one ally, against 200 total hostile weight, gives 0.25 >
		// 0.2, so the mover stays offensive.
		if(ComputeRelativeStrength(IsEnemy, IsAlly) > 0.2f)
		{
			return true;
		}

		// Same ratio with the check delegates swapped. Above 0.8 the mover plays defensively.
		if(ComputeRelativeStrength(IsAlly, IsEnemy) > 0.8f)
		{
			return false;
		}

		return true;
	}
	
	/// <summary>
	/// Builds the candidate list for the current stack and draws one action. It caches the mover
	/// state, gathers hostile stacks, picks a stance, and adds the offensive target or Defend. It
	/// then adds specials, a player spell and a ranged escape, drops movement candidates for
	/// immobile stacks, draws by weight, and stores the chosen memorize tile for the next turn.
	/// </summary>
	private PossibleAction Decide()
	{
		// Escape is allowed by default. DecideSpecial can clear this through the teleport or jump
		// helpers when they already plan a repositioning.
		_decideEscape = true;
		CreatureStack mover = _mover = scene.currentStack;
		
		// A one-shot Defend request set from elsewhere overrides all scoring for this turn only.
		if(mover.scriptData.ContainsKey(DefendOnceKey))
		{
			mover.scriptData.Remove(DefendOnceKey);
			return new PossibleAction {special = PossibleActionSpecial.Defend, priority = 1000};	
		}
		
		Creature moverCreature = mover.creature;
		
		_defaultAction = moverCreature.GetDefaultAction();
		_moverAttributes = mover.GetEffectiveAttributes();
		_moverActionPoints = mover.GetActionPoints();
		
		// The hostile list is reused between turns. It holds every living stack of every player
		// hostile to the mover, in player order.
		if(_enemies == null)
		{
			_enemies = new List<CreatureStack>(scene.aliveCreatures.Count);
		}
		else
		{
			_enemies.Clear();
		}
		
		foreach(BattlePlayerBase player in scene.players)
		{
			if(!IsPlayerEnemy(player))
			{
				continue;
			}
			_enemies.AddRange(player.aliveArmy);
		}

		if(debugAI)
		{
			Debug.Log("<color=cyan>--- " + mover.name + " ---</color>");
		}
		
		bool offensive = IsOffensive();
		if(debugAI && !offensive)
		{
			Debug.Log("<color=red>Defensive</color>");
		}
		
		// Raw army weights (count × leadership) of each side among living stacks, used to force
		// aggression and to set the waiting mood.
		int allyPower = 0;
		int enemyPower = 0;
		foreach(CreatureStack creature in scene.totalCreatures)
		{
			if(creature.isDead)
			{
				continue;
			}
			
			if(IsAlly(creature))
			{
				allyPower += creature.count * creature.creature.metadata.leadership;
			}
			if(IsEnemy(creature))
			{
				enemyPower += creature.count * creature.creature.metadata.leadership;
			}
		}
		
		// A strongly outnumbered side always attacks. Example: ally weight 100 against enemy
		// weight 250 overrides a defensive stance.
		if(enemyPower > 2 * allyPower)
		{
			offensive = true;
		}
		
		_wait = true;
		// Waiting is allowed only when the enemy weight is at least 0.8 of the ally weight and the
		// 60 % roll fails, so it happens about 40 % of the time. Example: ally 100, enemy 70 gives
		// 70 < 80, so no waiting.
		if(enemyPower < 0.8f * allyPower || random.value < 0.6f)
		{
			_wait = false;
		}
		
		FieldTile target = null;
		
		if(offensive)
		{
			target = DecideOffensive();
			if(debugAI)
			{
				if(target != null && target.creature != null)
				{
					Debug.Log("Target: " + target.creature.name, target.creature.gameObject);
				}
				else
				{
					Debug.Log("Target: none");
				}
			}
		}
		else
		{
			// In a defensive stance no attack target is chosen. Defend gets weight 100, and
			// DecideSpecial receives a null main target.
			_possibleActions.Add(new PossibleAction { special = PossibleActionSpecial.Defend, priority = 100});
		}
		
		// Specials are scored against the offensive target. Spells are scored only when the acting
		// player is a BattleCpuPlayer.
		DecideSpecial(target);
		
		BravelandOnline.BattleCpuPlayer cpuPlayer = SingletonBehaviour<BattleScene>.current.currentPlayer as BravelandOnline.BattleCpuPlayer;
		if(cpuPlayer != null)
		{
			DecideSpell(cpuPlayer, target);
		}

		ActionRanged ranged = _defaultAction as ActionRanged;
		// A ranged attacker looks for an escape tile when it is not berserk, no helper has planned
		// a repositioning, it has not escaped yet this turn, and either shooting in proximity is
		// restricted or an accurate range is set.
		if(!mover.GetEffectiveAttributes().custom.Bool("berserk") && _decideEscape && !_escaped && ranged != null)
		{
			if (ranged.proximity != ActionRangedProximity.Allowed || ranged.rangeAccurate > 0)
			{
				string debugString;
				FieldTile escapeTile = DecideRangedEscape(target, ranged, _moverActionPoints, null, out debugString);
				if (escapeTile && escapeTile != _mover.tile)
				{
					if (debugAI)
					{
						PPDebug.AppendLabel("escape", escapeTile.transform);
					}

					int x = escapeTile.tileX;
					int y = escapeTile.tileY;
					// The escape tile is trimmed to what the action points reach. The candidate
					// gets weight 500 and memorizes the current target so the next turn resumes
					// shooting at it.
					if (scene.TrimPath(scene.currentStack, ref x, ref y, _moverActionPoints) > 0)
					{
						_possibleActions.Add(new PossibleAction
						{
							special = PossibleActionSpecial.Escape,
							moveTo = scene.field.GetTileAtIndex(x, y),
							priority = 500,
							memorize = target,
							debug = debugString
						});
					}
				}
			}
		}

		// An immobile stack cannot carry out any candidate that needs movement. Entries are
		// removed from the end so RemoveAt does not skip the next element. Wait, Defend and Spell
		// candidates are kept, Escape is dropped, and targeted candidates stay only when their
		// action needs zero steps.
		if(_moverAttributes.effectiveSpeed == 0)
		{
			for (int i = _possibleActions.Count - 1; i >= 0; i--)
			{
				PossibleAction action = _possibleActions[i];
				if (action.moveTo != null && action.moveTo != _mover.tile)
				{
					_possibleActions.RemoveAt(i);
				}
				else if (action.special != PossibleActionSpecial.None)
				{
					if (action.special == PossibleActionSpecial.Escape)
					{
						_possibleActions.RemoveAt(i);
					}
				}
				else
				{
					if (action.target == null) continue;

					var targetAction = action.action;
					if (targetAction == null)
					{
						targetAction = _mover.creature.GetDefaultAction();
					}

					FieldTile targetTile;
					if (targetAction != null && targetAction.GetDistanceToAct(action.target, out targetTile) != 0)
					{
						_possibleActions.RemoveAt(i);
					}
				}
			}
		}
		
		if(debugAI)
		{
			string[] res = new string[_possibleActions.Count];
			for(int i=0; i < _possibleActions.Count; i++)
			{
				res[i] = _possibleActions[i].ToString();
			}
			Debug.Log("Possible: " + string.Join("; ", res));
		}
		
		// Weighted draw over every candidate: a candidate with priority 500 is five times as
		// likely as one with 100.
		PossibleAction chosenAction = GetRandomAction();
		
		// The memorized target is replaced on every decision. If the chosen action memorizes
		// nothing, the old memory is erased, so DecideOffensive only sees a target from the
		// immediately previous decision.
		mover.scriptData.Remove("memorizedTarget");
		if(chosenAction.memorize)
		{
			mover.scriptData["memorizedTarget"] = chosenAction.memorize;
			if(debugAI)
			{
				Debug.Log("Memorized: " + chosenAction.memorize.creature.name, chosenAction.memorize.creature.gameObject);
			}
		}
		
		return chosenAction;
	}

	/// <summary>
	/// Finds the best free reachable tile for a ranged stack by a six-entry score compared
	/// lexicographically: the first differing entry decides, a larger value wins, and ties keep the
	/// earlier tile in the column-by-column scan. Entry 0 penalises enemy contact, 1 is constant, 2
	/// rewards reaching the tile this turn, 3 and 4 penalise being closer or farther than the
	/// preferred range, and 5 sums distances to hostile melee stacks.
	/// </summary>
	private FieldTile DecideRangedEscape(FieldTile target, ActionRanged ranged, int actionPoints, MarkEscapeDistance markDistance, out string debugString)
	{
		// Preferred range is the larger of the minimum range and either the accurate range or,
		// when that is 0, the full range. Example: rangeMin 2, rangeAccurate 0, range 10 gives 10.
		int range = Mathf.Max(ranged.rangeMin, ranged.rangeAccurate > 0 ? ranged.rangeAccurate : ranged.range);
		FieldTile maxTile = null;
		// Pooled distance map, returned to the scene at the end. Callers may supply their own
		// marking routine, as the teleporting shooter does; otherwise ordinary walking distances
		// are marked.
		UtilityMap distanceMap = scene.AcquireUtilityMap();
		if(markDistance != null)
		{
			markDistance(ref distanceMap, _mover.tile.tileX, _mover.tile.tileY, _mover);
		}
		else
		{
			scene.MarkDistance(distanceMap, _mover.tile.tileX, _mover.tile.tileY, _mover);
		}
		
		// Whether the mover currently stands next to any hostile stack, regardless of the
		// proximity rule. The tile scan below can also set it for the mover's own tile.
		bool inProximity = false;
		foreach(FieldTile neighbor in _mover.tile)
		{
			if(neighbor.creature != null && IsEnemy(neighbor.creature))
			{
				inProximity = true;
				break;
			}
		}
		
		Field field = scene.field;
		for(int i = 0; i < scene.mapWidth; i++)
		{
			for(int j = 0; j < scene.mapHeight; j++)
			{
				// Only tiles the distance map reached and that are free for the mover are scored.
				if(!distanceMap.map[i, j].marked || !field.GetTileAtIndex(i, j).IsFreeFor(_mover))
				{
					continue;
				}
				_v[0] = 1;
				_v[1] = 1;
				_v[2] = 1;
				_v[3] = 0;
				_v[4] = 0;
				_v[5] = 0;
				bool escapeFromProximity = false;
				
				FieldTile tile = field.GetTileAtIndex(i, j);
				foreach(FieldTile neighbor in tile)
				{
					if(neighbor.creature != null && ranged.proximity != ActionRangedProximity.Allowed && IsEnemy(neighbor.creature))
					{
						if(tile == _mover.tile)
						{
							inProximity = true;
						}
						escapeFromProximity = true;
						break;
					}
				}
				
				// A mover already in contact also loses entry 0 on tiles it cannot reach this
				// turn, so an escape must complete now to count as a clean escape.
				if(inProximity)
				{
					if(escapeFromProximity || distanceMap.map[i, j].value >= actionPoints)
					{
						_v[0] = 0;
					}
				}
				else if(escapeFromProximity)
				{
					_v[0] = 0;
				}
				
				// Entry 2 is cleared for tiles at or beyond the action points. Example: with 3
				// points, a tile at distance 3 scores 0 and one at distance 2 scores 1.
				if(distanceMap.map[i, j].value >= actionPoints)
				{
					_v[2] = 0;
				}		
				
				// Range penalties need a target and a range above 1. Example with range 6: a tile
				// 4 away scores entry 3 = -2 and entry 4 = 0; a tile 8 away scores 0 and -2; a
				// tile exactly 6 away scores 0 and 0.
				if(target != null && range > 1)
				{
					int distToTarget = scene.GetDistance(i, j, target.tileX, target.tileY, null);
					
					_v[3] = Mathf.Min(0, distToTarget - range);
					_v[4] = Mathf.Min(0, range - distToTarget);
				}
			
				// Entry 5 grows with the total distance to every living hostile non-shooter, so
				// among otherwise equal tiles the one farthest from melee threats wins.
				foreach(CreatureStack stack in scene.aliveCreatures)
				{
					if(!stack.creature.isShooter && IsEnemy(stack))
					{
						_v[5] += scene.GetDistance(i, j, stack.tile.tileX, stack.tile.tileY, null);
					}
				}
					
				if(debugAI)
				{
					PPDebug.AppendLabel(string.Join(",", _v.Select(v => v.ToString()).ToArray()) + " - " + distanceMap.map[i,j].value, tile.transform, inProximity ? Color.magenta : Color.cyan);
				}
				
				// The first scored tile seeds the best vector; later tiles must beat it on the
				// first differing entry.
				if(maxTile == null)
				{
					maxTile = tile;
					_v.CopyTo(_bestV, 0);	
				}
				else
				{
					for(int k = 0; k < _v.Length; k++)
					{
						if(_v[k] != _bestV[k])
						{
							if(_v[k] > _bestV[k])
							{
								maxTile = tile;
								_v.CopyTo(_bestV, 0);
							}
							break;
						}
					}
				}
			}
		}
		
		scene.ReleaseUtilityMap(distanceMap);
		
		// The winning vector is only formatted when debugging; otherwise the out parameter is
		// null.
		debugString = debugAI ? string.Join(",", _bestV.Select(x => x.ToString()).ToArray()) : null;
		return maxTile;
	}
	
	/// <summary>
	/// Scores each available player spell by name. Each scored spell gets its best target and an
	/// integer priority from estimated damage or value, and the scored spells are drawn by weight.
	/// The winner becomes a candidate only when its rune cost is affordable; otherwise the player's
	/// spell is skipped. Nothing is done for berserk movers, when the special button is
	/// unavailable, or during a supported AI battle.
	/// </summary>
	private void DecideSpell(BravelandOnline.BattleCpuPlayer player, FieldTile mainTarget)
	{
		if(!player.isSpecialButtonAvailable || _moverAttributes.custom.Bool("berserk"))
		{
			return;
		}

		if (player.isAiBattleSupported && scene.aiBattleActivated)
		{
			return;
		}
		
		Spell[] spells = player.GetAvailableSpells();
		_possibleSpells.Clear();
		for(int i=0; i < spells.Length; i++)
		{
			int actionPriority = 0;
			FieldTile target = null;
			FieldTile memorize = null;
			Spell spell = spells[i];
			
			if(spell == null)
			{
				continue;
			}
			
			// The faction's hero ability takes its initial and repeat cooldown from the faction
			// table before the cooldown check, and is left out while any cooldown rounds remain.
			BravelandOnline.Core.Tables.FactionSpecialSpellInfo factionAbility = BravelandOnline.Core.Tables.Factions[(int)player.player.faction].heroAbility;
			
			if(spell.name == factionAbility.id)
			{
				spell.initialCooldown = factionAbility.initialCooldown;
				spell.cooldown = factionAbility.cooldown;
				if(spell.GetCooldownRounds() != 0)
				{	
					continue;
				}
			}

			// Direct damage spell: the castable target with the highest expected damage wins, and
			// the priority is that damage rounded. Example: 37.6 expected damage gives priority
			// 38.
			if(spell.name == "Fire.Arrow")
			{
				Fix64 target_dmg = Fix64.Zero;
				foreach(var t in spell.EnumerateCreatureTargets())
				{
					if(!spell.CanTarget(t.stack.tile))
						continue;
					var composite = spell.GetComponent<BravelandOnline.CompositeTargetedSpell>();
					var damage = composite.GetDamageInput(t.stack.tile);
					Fix64 dmg = CreatureStack.CalculateDamageDataWithEffects(t.stack, null, 1, spell, damage).average;
					if(dmg > target_dmg)
					{
						target_dmg = dmg;
						target = t.stack.tile;
					}
				}
				if(target != null)
				{
					actionPriority = (int)(long)Fix64.Round(target_dmg);
				}
			}
			
			// Same best-damage scoring as the fire arrow.
			if(spell.name == "Courage.Cannon")
			{
				Fix64 target_dmg = Fix64.Zero;
				foreach(var t in spell.EnumerateCreatureTargets())
				{
					if(!spell.CanTarget(t.stack.tile))
						continue;
					var composite = spell.GetComponent<BravelandOnline.CompositeTargetedSpell>();
					var damage = composite.GetDamageInput(t.stack.tile);
					Fix64 dmg = CreatureStack.CalculateDamageDataWithEffects(t.stack, null, 1, spell, damage).average;
					if(dmg > target_dmg)
					{
						target_dmg = dmg;
						target = t.stack.tile;
					}
				}
				if(target != null)
				{
					actionPriority = (int)(long)Fix64.Round(target_dmg);
				}
			}
			
			// Poison skips stacks already carrying the burn effect and counts twice the immediate
			// damage, so it outweighs a one-off hit of the same size.
			if(spell.name == "Mystics.Poison")
			{
				Fix64 target_dmg = Fix64.Zero;
				CreatureStackEffect temp_effect = spell.GetComponent<BurnEffect>().CreateEffect();
				foreach(var t in spell.EnumerateCreatureTargets())
				{
					if(!spell.CanTarget(t.stack.tile) || hasEffect(t.stack, temp_effect))
						continue;
					var composite = spell.GetComponent<BravelandOnline.CompositeTargetedSpell>();
					var damage = composite.GetDamageInput(t.stack.tile);
					Fix64 dmg = (Fix64)2 * CreatureStack.CalculateDamageDataWithEffects(t.stack, null, 1, spell, damage).average;
					if(dmg > target_dmg)
					{
						target_dmg = dmg;
						target = t.stack.tile;
					}
				}
				if(target != null)
				{
					actionPriority = (int)(long)Fix64.Round(target_dmg);
				}
			}
			
			// Defensive shield. For each castable stack, every hostile stack that could reach it
			// within 1..turns turns adds its expected damage, scaled by the level's defense
			// percentages divided by 100. The stack facing the most incoming damage wins. Example:
			// with turns 2, an enemy reaching only on the second turn is counted once and one
			// already in reach twice.
			if(spell.name == "Ice.Shield")
			{
				SpellDefenseEffectConfigurator configurator = spell.GetComponent<SpellDefenseEffectConfigurator>();
				int turns = spell.GetComponent<DefenseEffect>().turns;
				// Starting at -1 means a castable stack with zero incoming damage can still be
				// chosen.
				Fix64 target_dmg = -Fix64.One;
				foreach(var t in spell.EnumerateCreatureTargets())
				{
					if(!spell.CanTarget(t.stack.tile))
						continue;
					Fix64 dmg = Fix64.Zero;
					foreach(CreatureStack enemy in SingletonBehaviour<BattleScene>.current.aliveCreatures)
					{
						if(!SingletonBehaviour<BattleScene>.current.IsEnemy(t.stack, null, enemy, null))
							continue;
						for(int c = 0; c < turns; c++)
						{
							if(CanToAttack(enemy, t.stack, c+1))
								dmg += GetDamage(enemy, t.stack, (Fix64)configurator.levels[spell.data.level].physicalDefense/(Fix64)100, (Fix64)configurator.levels[spell.data.level].magicalDefense/(Fix64)100);
						}
					}
					if(target_dmg < dmg)
					{
						target_dmg = dmg;
						target = t.stack.tile;
					}
				}
				if(target != null)
				{
					actionPriority = (int)(long)Fix64.Round(target_dmg);
				}
			}
			
			// Same scheme as the defensive shield, but only attacks that draw retaliation count,
			// and the level value is used as the physical multiplier.
			if(spell.name == "Fire.Shield")
			{
				SpellBackfireEffectConfigurator configurator = spell.GetComponent<SpellBackfireEffectConfigurator>();
				int turns = spell.GetComponent<BackfireEffect>().turns;
				Fix64 target_dmg = -Fix64.One;
				foreach(var t in spell.EnumerateCreatureTargets())
				{
					if(!spell.CanTarget(t.stack.tile))
						continue;
					Fix64 dmg = Fix64.Zero;
					foreach(CreatureStack enemy in SingletonBehaviour<BattleScene>.current.aliveCreatures)
					{
						if(!SingletonBehaviour<BattleScene>.current.IsEnemy(t.stack, null, enemy, null))
							continue;
						for(int c = 0; c < turns; c++)
						{
							if(CanToAttackWithRetaliated(enemy, t.stack, c+1))
								dmg += GetDamage(enemy, t.stack, configurator.levels[spell.data.level].ToFix64(), Fix64.Zero);
						}
					}
					if(target_dmg < dmg)
					{
						target = t.stack.tile;
						target_dmg = dmg;
					}
				}
				if(target != null)
				{
					actionPriority = (int)(long)Fix64.Round(target_dmg);
				}
			}

			// Curse: stacks already cursed are skipped. It scores the damage hostile attackers
			// could add to the target over the effect's turns, and memorizes the target so the
			// next decision keeps attacking it.
			if(spell.name == "Darkness.BlackSpot")
			{
				SpellCurseEffectConfigurator configurator = spell.GetComponent<SpellCurseEffectConfigurator>();
				CreatureStackEffect temp_effect = spell.GetComponent<CurseEffect>().CreateEffect();
				int turns = spell.GetComponent<CurseEffect>().turns;
				Fix64 target_dmg = -Fix64.One;
				foreach(var t in spell.EnumerateCreatureTargets())
				{
					if(!spell.CanTarget(t.stack.tile) || hasEffect(t.stack, temp_effect))
						continue;
						
					Fix64 dmg = Fix64.Zero;
					foreach(CreatureStack enemy in SingletonBehaviour<BattleScene>.current.aliveCreatures)
					{
						if(!SingletonBehaviour<BattleScene>.current.IsEnemy(enemy, null, t.stack, null))
							continue;
						for(int c = 0; c < turns; c++)
						{
							if(CanToAttack(enemy, t.stack, c+1))
							{
								dmg += GetDamageMultFactor(enemy, t.stack, configurator.levels[spell.data.level].ToFix64());
							}
						}
					}
					
					if(target_dmg < dmg)
					{
						target_dmg = dmg;
						target = t.stack.tile;
						memorize = target;
					}
				}
				if(target != null)
				{
					actionPriority = (int)(long)Fix64.Round(target_dmg);
				}
			}
			
			// Concentration buff on an ally. For each turn it averages the extra damage the stack
			// would deal to enemies it can reach, and separately the extra damage when retaliating
			// against enemies that can reach it. Both averages are added per turn.
			if(spell.name == "Nature.Concentration")
			{
				SpellConcentrationFactorEffectConfigurator configurator = spell.GetComponent<SpellConcentrationFactorEffectConfigurator>();
				CreatureStackEffect temp_effect = spell.GetComponent<ConcentrationFactorEffect>().CreateEffect();
				int turns = spell.GetComponent<ConcentrationFactorEffect>().turns;
				Fix64 target_dmg = -Fix64.One;
				foreach(var t in spell.EnumerateCreatureTargets())
				{
					if(!spell.CanTarget(t.stack.tile) || hasEffect(t.stack, temp_effect))
						continue;
					Fix64 dmg = Fix64.Zero;
					for(int c = 0; c < turns; c++)
					{
						int att_count = 0;
						int def_count = 0;
						Fix64 att_target_dmg = Fix64.Zero;
						Fix64 def_target_dmg = Fix64.Zero;
						foreach(CreatureStack enemy in SingletonBehaviour<BattleScene>.current.aliveCreatures)
						{
							if(!SingletonBehaviour<BattleScene>.current.IsEnemy(t.stack, null, enemy, null))
							{
								continue;
							}
							if(CanToAttack(t.stack, enemy, c+1))
							{
								att_target_dmg += GetDamageConcentration(t.stack, enemy, configurator.levels[spell.data.level].ToFix64());
								att_count += 1;
							}
							if(CanToAttackWithRetaliated(enemy, t.stack, c+1))
							{
								def_target_dmg += GetDamageConcentration(t.stack, enemy, configurator.levels[spell.data.level].ToFix64());
								def_count += 1;
							}
						}
						if(att_count > 0)
						{
							dmg += att_target_dmg / (Fix64)att_count;
						}
						if(def_count > 0)
						{
							dmg += def_target_dmg / (Fix64)def_count;
						}
					}
					if(target_dmg < dmg)
					{
						target_dmg = dmg;
						target = t.stack.tile;
					}
				}
				if(target != null)
				{
					actionPriority = (int)(long)Fix64.Round(target_dmg);
				}
			}

			// Attack buff: same per-turn averaging of the stack's attacks and retaliations, with
			// damage scaled by the level factor.
			if(spell.name == "Rage.Furiosity")
			{
				SpellAttackEffectConfigurator configurator = spell.GetComponent<SpellAttackEffectConfigurator>();
				CreatureStackEffect temp_effect = spell.GetComponent<AttackEffect>().CreateEffect();
				int turns = spell.GetComponent<AttackEffect>().turns;
				Fix64 target_dmg = -Fix64.One;
				foreach(var targ in spell.EnumerateCreatureTargets())
				{
					if(!spell.CanTarget(targ.stack.tile) || hasEffect(targ.stack, temp_effect))
						continue; 
					Fix64 dmg = Fix64.Zero;
					for(int c = 0; c < turns; c++)
					{
						int att_count = 0;
						int def_count = 0;
						Fix64 att_target_dmg = Fix64.Zero;
						Fix64 def_target_dmg = Fix64.Zero;
						foreach(CreatureStack enemy in SingletonBehaviour<BattleScene>.current.aliveCreatures)
						{
							if(!SingletonBehaviour<BattleScene>.current.IsEnemy(targ.stack, null, enemy, null))
							{
								continue;
							}
							if(CanToAttack(targ.stack, enemy, c+1))
							{
								att_target_dmg += GetDamageMultFactor(targ.stack, enemy, configurator.levels[spell.data.level].ToFix64());
								att_count += 1;
							}
							if(CanToAttackWithRetaliated(enemy, targ.stack, c+1))
							{
								def_target_dmg += GetDamageMultFactor(targ.stack, enemy, configurator.levels[spell.data.level].ToFix64());
								def_count += 1;
							}
						}
						if(att_count > 0)
						{
							dmg += att_target_dmg / (Fix64)att_count;
						}
						if(def_count > 0)
						{
							dmg += def_target_dmg / (Fix64)def_count;
						}
					}
					if(target_dmg < dmg)
					{
						target_dmg = dmg;
						target = targ.stack.tile;
					}
				}
				if(target != null)
				{
					actionPriority = (int)(long)Fix64.Round(target_dmg);
				}
			}

			// Armor reduction on an enemy: sums the damage hostile attackers could deal to it over
			// the effect's turns with the level factor, starting from zero. The chosen target is
			// memorized.
			if(spell.name == "Darkness.DestroyArmor")
			{
				SpellDefenseFactorEffectConfigurator configurator = spell.GetComponent<SpellDefenseFactorEffectConfigurator>();
				int turns = spell.GetComponent<DefenseFactorEffect>().turns;
				Fix64 target_dmg = Fix64.Zero;
				foreach(var t in spell.EnumerateCreatureTargets())
				{
					if(!spell.CanTarget(t.stack.tile))
						continue;
						
					Fix64 dmg = Fix64.Zero;
					foreach(CreatureStack enemy in SingletonBehaviour<BattleScene>.current.aliveCreatures)
					{
						if(!SingletonBehaviour<BattleScene>.current.IsEnemy(t.stack, null, enemy, null))
							continue;
							
						for(int c = 0; c < turns; c++)
						{
							if(CanToAttack(enemy, t.stack, c+1))
							{
								dmg += GetDamageMultFactor(enemy, t.stack, configurator.levels[spell.data.level].ToFix64());
							}
						}
					}
					
					if(target_dmg < dmg)
					{
						target_dmg = dmg;
						target = t.stack.tile;
						memorize = target;
					}
				}
				if(target != null)
				{
					actionPriority = (int)(long)Fix64.Round(target_dmg);
				}
			}

			// Weakening: same averaging as the attack buff, but with the level factor negated
			// before scaling.
			if(spell.name == "Mystics.Weakness")
			{
				SpellAttackEffectConfigurator configurator = spell.GetComponent<SpellAttackEffectConfigurator>();
				CreatureStackEffect temp_effect = spell.GetComponent<AttackEffect>().CreateEffect();
				int turns = spell.GetComponent<AttackEffect>().turns;
				Fix64 target_dmg = Fix64.Zero;
				foreach(var targ in spell.EnumerateCreatureTargets())
				{
					if(!spell.CanTarget(targ.stack.tile) || hasEffect(targ.stack, temp_effect))
						continue; 
						
					Fix64 dmg = Fix64.Zero;
					for(int c = 0; c < turns; c++)
					{
						Fix64 att_target_dmg = Fix64.Zero;
						Fix64 def_target_dmg = Fix64.Zero;
						int att_count = 0;
						int def_count = 0;
						
						foreach(CreatureStack enemy in SingletonBehaviour<BattleScene>.current.aliveCreatures)
						{
							if(!SingletonBehaviour<BattleScene>.current.IsEnemy(targ.stack, null, enemy, null))
							{
								continue;
							}
							
							if(CanToAttack(targ.stack, enemy, c+1))
							{
								att_target_dmg += GetDamageMultFactor(targ.stack, enemy, -configurator.levels[spell.data.level].ToFix64());
								att_count += 1;
							}
							
							if(CanToAttackWithRetaliated(enemy, targ.stack, c+1))
							{
								def_target_dmg += GetDamageMultFactor(targ.stack, enemy, -configurator.levels[spell.data.level].ToFix64());
								def_count += 1;
							}
						}
						
						if(att_count > 0)
						{
							dmg += att_target_dmg / (Fix64)att_count;
						}
						if(def_count > 0)
						{
							dmg += def_target_dmg / (Fix64)def_count;
						}
					}
					
					if(target_dmg < dmg)
					{
						target_dmg = dmg;
						target = targ.stack.tile;
						memorize = target;
					}
				}
				if(target != null)
				{
					actionPriority = (int)(long)Fix64.Round(target_dmg);
				}
			}

			// Trance: every hostile shooter adds its scaled damage once per turn, and retaliations
			// the stack would trade are averaged per turn.
			if(spell.name == "Rage.Trance")
			{
				SpellRageTranceEffectConfigurator configurator = spell.GetComponent<SpellRageTranceEffectConfigurator>();
				CreatureStackEffect temp_effect = spell.GetComponent<SpellRageTranceEffect>().CreateEffect();
				int turns = spell.GetComponent<SpellRageTranceEffect>().turns;
				Fix64 target_dmg = Fix64.Zero;
				foreach(var t in spell.EnumerateCreatureTargets())
				{
					if(!spell.CanTarget(t.stack.tile) || hasEffect(t.stack, temp_effect))
						continue;
						
					Fix64 dmg = Fix64.Zero;
					for(int c = 0; c < turns; c++)
					{
						Fix64 def_target_dmg = Fix64.Zero;
						int def_count = 0;
						foreach(CreatureStack enemy in SingletonBehaviour<BattleScene>.current.aliveCreatures)
						{
							if(!SingletonBehaviour<BattleScene>.current.IsEnemy(t.stack, null, enemy, null))
							{
								continue;
							}
							
							if(enemy.creature.isShooter)
							{
								dmg += GetDamageMultFactor(enemy, t.stack, configurator.levels[spell.data.level].ToFix64());
							}
							
							if(CanToAttackWithRetaliated(t.stack, enemy, c+1))
							{	
								def_target_dmg += GetDamageMultFactor(enemy, t.stack, configurator.levels[spell.data.level].ToFix64());
								def_count += 1;
							}
						}
						
						if(def_count > 0)
						{
							dmg += def_target_dmg / (Fix64)def_count;
						}
					}
					
					if(target_dmg < dmg)
					{
						target_dmg = dmg;
						target = t.stack.tile;
					}
				}
				if(target != null)
				{
					actionPriority = (int)(long)Fix64.Round(target_dmg);
				}
			}

			// Same best-damage scoring as the fire arrow.
			if(spell.name == "Ice.Shard")
			{
				Fix64 target_dmg = Fix64.Zero;
				foreach(var t in spell.EnumerateCreatureTargets())
				{
					if(!spell.CanTarget(t.stack.tile))
						continue;
					var composite = spell.GetComponent<BravelandOnline.CompositeTargetedSpell>();
					var damage = composite.GetDamageInput(t.stack.tile);
					Fix64 dmg = CreatureStack.CalculateDamageDataWithEffects(t.stack, null, 1, spell, damage).average;
					if(dmg > target_dmg)
					{
						target_dmg = dmg;
						target = t.stack.tile;
					}
				}
				if(target != null)
				{
					actionPriority = (int)(long)Fix64.Round(target_dmg);
				}
			}

			// Slow: negated-factor averaging plus the tactical bonus from GetPriorityFromSlow,
			// added before comparing. The chosen target is memorized.
			if(spell.name == "Nature.Slow")
			{
				SpellAttackEffectConfigurator configurator = spell.GetComponent<SpellAttackEffectConfigurator>();
				CreatureStackEffect temp_effect = spell.GetComponent<AttackEffect>().CreateEffect();
				int turns = spell.GetComponent<AttackEffect>().turns;
				Fix64 target_dmg = Fix64.Zero;
				foreach(var t in spell.EnumerateCreatureTargets())
				{
					if(!spell.CanTarget(t.stack.tile) || hasEffect(t.stack, temp_effect))
						continue;
					Fix64 dmg = Fix64.Zero;
					for(int c = 0; c < turns; c++)
					{
						Fix64 att_target_dmg = Fix64.Zero;
						Fix64 def_target_dmg = Fix64.Zero;
						int att_count = 0;
						int def_count = 0;
						foreach(CreatureStack enemy in SingletonBehaviour<BattleScene>.current.aliveCreatures)
						{
							if(!SingletonBehaviour<BattleScene>.current.IsEnemy(t.stack, null, enemy, null))
							{
								continue;
							}
							if(CanToAttack(t.stack, enemy, c+1))
							{
								att_target_dmg += GetDamageMultFactor(t.stack, enemy, -configurator.levels[spell.data.level].ToFix64());
								att_count += 1;
							}
							if(CanToAttackWithRetaliated(enemy, t.stack, c+1))
							{
								def_target_dmg += GetDamageMultFactor(t.stack, enemy, -configurator.levels[spell.data.level].ToFix64());
								def_count += 1;
							}
						}
						if(att_count > 0)
						{
							dmg += att_target_dmg / (Fix64)att_count;
						}
						if(def_count > 0)
						{
							dmg += def_target_dmg / (Fix64)def_count;
						}
					}
					int priority = GetPriorityFromSlow(t.stack); 
					if(target_dmg < dmg + (Fix64)priority)
					{
						target_dmg = dmg + (Fix64)priority;
						target = t.stack.tile;
						memorize = target;
					}
				}
				if(target != null)
				{
					actionPriority = (int)(long)Fix64.Round(target_dmg);
				}
			}
			
			// Speed boost reuses the speed-ability helpers with the spell's bonus. The helper only
			// decides whether a target is set; the priority is then fixed at 500 for shooters and
			// 250 for others.
			if(spell.name == "Courage.Boost")
			{
				int speedBonus = spell.GetComponent<SpeedEffect>().bonus;

				FieldTile dummyTile = null;
				if(_mover.creature.isShooter)
				{
					DecideArcherVagabondBoost(_moverActionPoints + speedBonus, ref actionPriority, ref target, ref dummyTile);
					actionPriority = 500;
				}
				else
				{
					DecideGoblinBoot(mainTarget, _moverActionPoints + speedBonus, ref actionPriority, ref target, ref dummyTile);
					actionPriority = 250;
				}
			}

			// Bomb adds a splash share for every occupied neighbour that is not hostile to the
			// struck stack. Example: 40 direct damage plus two such neighbours taking 20 each at
			// 25 % splash gives 50.
			if(spell.name == "Courage.Bomb")
			{
				Fix64 target_dmg = Fix64.Zero;
				BravelandOnline.CompositeTargetedSpell composite = spell.GetComponent<BravelandOnline.CompositeTargetedSpell>();
				float factor = spell.GetComponent<SpellSplashDamageApplicator>().percentToNeighbours;
				foreach(var t in spell.EnumerateCreatureTargets())
				{
					if(!spell.CanTarget(t.stack.tile))
						continue;
					var damage = composite.GetDamageInput(t.stack.tile);
					Fix64 dmg = CreatureStack.CalculateDamageDataWithEffects(t.stack, null, 1, spell, damage).average;
					foreach(FieldTile neighbor in t.stack.tile)
					{
						if(neighbor == null || neighbor.creature == null)
						{
							continue;
						}
						if(SingletonBehaviour<BattleScene>.current.IsEnemy(t.stack, null, neighbor.creature, null))
						{
							continue;
						}
						damage = composite.GetDamageInput(neighbor.creature.tile);
						dmg += CreatureStack.CalculateDamageDataWithEffects(neighbor.creature, null, 1, spell, damage).average * factor.ToFix64();
					}
					if(target_dmg < dmg)
					{
						target_dmg = dmg;
						target = t.stack.tile;
					}
				}
				if(target != null)
				{
					actionPriority = (int)(long)Fix64.Round(target_dmg);
				}
			}

			// Rain hits random hostile stacks, so it is scored as expected damage. When there are
			// no more hostile stacks than maxTargets, all are summed. Otherwise each stack's
			// damage is weighted by maxTargets/count; for example, with 5 stacks and 2 targets
			// each counts at 2/5.
			if(spell.name == "Fire.Rain")
			{
				Fix64 target_dmg = Fix64.Zero;
				BravelandOnline.CompositeRandomTargetedSpell composite = spell.GetComponent<BravelandOnline.CompositeRandomTargetedSpell>();
				int maxTargets = composite.maxTargets;
				List<CreatureStack> target_list = new List<CreatureStack>();
				foreach(CreatureStack t in SingletonBehaviour<BattleScene>.current.aliveCreatures)
				{
					if(!SingletonBehaviour<BattleScene>.current.IsEnemy(null, SingletonBehaviour<BattleScene>.current.currentPlayer, t, null))
					{
						continue;
					}
					target_list.Add(t);
				}
				if(target_list.Count <= maxTargets)
				{
					foreach(CreatureStack t in target_list)
					{
						var damage = composite.GetDamageInput(t.tile);
						target_dmg += CreatureStack.CalculateDamageDataWithEffects(t, null, 1, spell, damage).average;
					}
				}
				else
				{
					foreach(CreatureStack t in target_list)
					{
						var damage = composite.GetDamageInput(t.tile);
						target_dmg += CreatureStack.CalculateDamageDataWithEffects(t, null, 1, spell, damage).average * (Fix64)maxTargets / (Fix64)target_list.Count;
					}
				}
				actionPriority = (int)(long)Fix64.Round(target_dmg);
				// Rain is added here with no target. Its local target stays null, so the generic
				// add below does not add it a second time.
				_possibleSpells.Add(new PossibleAction
						{
							action = spell,
							special = PossibleActionSpecial.Spell,
							target = null,
							priority = actionPriority,
							memorize = null
						});
			}

			// Every other spell becomes a candidate only when a target was found.
			if(target != null)
			{
				_possibleSpells.Add(new PossibleAction
							{
								action = spell,
								special = PossibleActionSpecial.Spell,
								target = target,
								priority = actionPriority,
								memorize = memorize
							});
			}
		}
		if(_possibleSpells.Count > 0)
		{
			if(debugAI)
			{
				foreach(var action in _possibleSpells)
				{
					Debug.Log(action.ToString());
				}
			}
			// Weighted draw among the scored spells, so the highest estimate is likely but not
			// certain to be chosen.
			PossibleAction chosenSpell = GetRandomSpell();
			Spell chosenSpellSpell = chosenSpell.action as Spell;
			// Rune cost is checked only for the drawn spell. An unaffordable draw skips
			// spellcasting for this decision instead of trying another spell.
			if(chosenSpellSpell != null && chosenSpellSpell.runeCost <= player.runes)
			{
				_possibleActions.Add(new PossibleAction
				{
					action = chosenSpell.action,
					special = PossibleActionSpecial.Spell,
					target = chosenSpell.target,
					priority = chosenSpell.priority,
					memorize = chosenSpell.memorize
				});
			}
			else
			{
				player.SkipSpell();
			}
		}
	}
	
	/// <summary>
	/// Expected damage of the attacker's default action on the defender, after effects, scaled by
	/// the physical or magical multiplier depending on the damage type and capped at the defender's
	/// total hit points. Any other damage type counts as 0.
	/// </summary>
	private Fix64 GetDamage(CreatureStack attacker, CreatureStack defender, Fix64 physicalDefense, Fix64 magicalDefense)
	{
		CreatureAction attackAct = attacker.creature.defaultAction;
		if(!attackAct)
		{
			return Fix64.Zero;
		}
		
		// Refreshes the attacker's action before reading its damage input, so the estimate uses
		// current modifiers.
		attackAct.UpdateState();
		
		DamageInput damage = attackAct.GetDamageInput(defender.tile);
		DamageData dam_data = CreatureStack.CalculateDamageDataWithEffects(defender, attacker, attacker.count, attackAct, damage);
		Fix64 dam = dam_data.average;
		
		if(damage.type == ActionDamageType.Physical)
		{
			return Fix64.Min(dam * physicalDefense, (Fix64)defender.totalHitPoints);
		}
		else if(damage.type == ActionDamageType.Magical)
		{
			return Fix64.Min(dam * magicalDefense, (Fix64)defender.totalHitPoints);
		}
		
		return Fix64.Zero;
	}
	
	/// <summary>
	/// Extra damage from raising the roll's minimum toward its maximum by factor. The result is the
	/// increase over the normal average, clamped between 0 and the defender's total hit points.
	/// Example: min 10, max 20, factor 0.5 moves the minimum to 15.
	/// </summary>
	private Fix64 GetDamageConcentration(CreatureStack attacker, CreatureStack defender, Fix64 factor)
	{
		CreatureAction attackAct = attacker.creature.defaultAction;
		if(!attackAct)
		{
			return Fix64.Zero;
		}
		
		attackAct.UpdateState();
		
		DamageInput damage = attackAct.GetDamageInput(defender.tile);
		DamageData dam_data = CreatureStack.CalculateDamageDataWithEffects(defender, attacker, attacker.count, attackAct, damage);
		Fix64 dam = dam_data.average;
		
		var damage2 = damage;
		damage2.minValue = PPUtilities.LerpInt(damage.minValue, damage.maxValue, (float)factor);
		dam_data = CreatureStack.CalculateDamageDataWithEffects(defender, attacker, attacker.count, attackAct, damage2);
		Fix64 dam2 = dam_data.average;
		return Fix64.Min((Fix64)defender.totalHitPoints, Fix64.Max(Fix64.Zero, dam2 - dam));
	}

	/// <summary>
	/// Expected default-action damage multiplied by factor and capped at the defender's total hit
	/// points. There is no lower clamp, so a negative factor gives a negative value.
	/// </summary>
	private Fix64 GetDamageMultFactor(CreatureStack attacker, CreatureStack defender, Fix64 factor)
	{
		CreatureAction attackAct = attacker.creature.defaultAction;
		if(!attackAct)
		{
			return Fix64.Zero;
		}
		
		attackAct.UpdateState();
		
		DamageInput damage = attackAct.GetDamageInput(defender.tile);
		DamageData dam_data = CreatureStack.CalculateDamageDataWithEffects(defender, attacker, attacker.count, attackAct, damage);
		Fix64 dam = dam_data.average;
		return Fix64.Min((Fix64)defender.totalHitPoints, dam * factor);
	}

	/// <summary>
	/// Rough check whether the attacker can strike within count turns. Shooters always can. Against
	/// a shooter, the attacker's own reach over count turns must cover the path distance. Between
	/// two melee stacks, their combined reach averaged per turn is halved, rounding up. Example:
	/// reaches 8 and 6 over 2 turns give (8+6+1)/2 = 7, then (7+1)/2 = 4, so the distance must be
	/// at most 4.
	/// </summary>
	private bool CanToAttack(CreatureStack attacker, CreatureStack defender, int count)
	{
		if(!attacker.creature.defaultAction)
			return false;
		if(attacker.creature.isShooter)
		{
			return true;
		}
		int dist = SingletonBehaviour<BattleScene>.current.GetDistance(attacker.tile.tileX, attacker.tile.tileY, defender.tile.tileX, defender.tile.tileY, attacker);
		if(defender.creature.isShooter)
		{
			int steps = GetDist(attacker, null, count);
			return steps >= dist;
		}
		int steps_melee = GetDist(attacker, defender, count);
		steps_melee = (steps_melee+1)/2;
		return steps_melee >= dist;
	}
	
	/// <summary>
	/// Like CanToAttack, but for attacks that draw retaliation. A shooter only counts when it
	/// stands adjacent (distance 1) to a non-shooter, and never against a shooter.
	/// </summary>
	private bool CanToAttackWithRetaliated(CreatureStack attacker, CreatureStack defender, int count)
	{
		if(!attacker.creature.defaultAction)
		{
			return false;
		}
		if(attacker.creature.isShooter)
		{
			if(defender.creature.isShooter)
			{
				return false;
			}
			int dist = SingletonBehaviour<BattleScene>.current.GetDistance(attacker.tile.tileX, attacker.tile.tileY, defender.tile.tileX, defender.tile.tileY, attacker);
			return dist == 1;
		}
		int dist_melee = SingletonBehaviour<BattleScene>.current.GetDistance(attacker.tile.tileX, attacker.tile.tileY, defender.tile.tileX, defender.tile.tileY, attacker);
		if(defender.creature.isShooter)
		{
			int steps = GetDist(attacker, null, count);
			return steps >= dist_melee;
		}
		int steps_melee = GetDist(attacker, defender, count);
		steps_melee = (steps_melee+1)/2;
		return steps_melee >= dist_melee;
	}
	
	/// <summary>
	/// Reach used by the attack checks. With one stack given it is that stack's step total. With
	/// both it is the ceiling of their combined steps divided by count. With neither it is 0.
	/// </summary>
	private int GetDist(CreatureStack attacker, CreatureStack defender, int count)
	{
		if(attacker == null && defender == null)
		{
			return 0;
		}
		else if(attacker == null || defender == null)
		{
			if(attacker == null)
			{
				return GetStep(defender, count);
			}
			return GetStep(attacker, count);
		}
		int attacker_speed = GetStep(attacker, count);
		int defender_speed = GetStep(defender, count);
		return (attacker_speed + defender_speed + count - 1)/count;
	}

	/// <summary>
	/// Tiles a stack can cover in count turns: its remaining action points if it has not finished
	/// this turn, plus its effective speed for each further turn. Example: 3 points left, speed 4,
	/// count 2 gives 7.
	/// </summary>
	private int GetStep(CreatureStack stack, int count)
	{
		int speed = 0;
		if(!stack.hasFinishedTurn)
		{
			speed += stack.GetActionPoints();
		}
		speed += stack.GetEffectiveAttributes().effectiveSpeed*(count-1);
		return speed;
	}
	
	/// <summary>
	/// True when the stack carries an effect with the same id. Null or empty ids never match.
	/// </summary>
	private bool hasEffect(CreatureStack target, CreatureStackEffect effect)
	{
		if(effect == null || string.IsNullOrEmpty(effect.id))
		{
			return false;
		}
		bool has = false;
		foreach(CreatureStackEffect e in target.effects)
		{
			if(e == null || string.IsNullOrEmpty(e.id))
			{
				continue;
			}
			if(e.id == effect.id)
			{
				has = true;
			}
		}
		return has;
	}
	
	/// <summary>
	/// Tactical value of slowing a stack, multiplied by 100. A shooter adds 1 per adjacent hostile
	/// melee stack. A melee stack with effective speed exactly 2 adds 2 per adjacent hostile
	/// shooter. A melee stack also adds 2 per shooter, or 1 per other stack, that it can reach at
	/// exactly its speed and would act before. Example: a shooter next to two hostile melee stacks
	/// scores 200.
	/// </summary>
	private int GetPriorityFromSlow(CreatureStack target)
	{
		int priority = 0;
		foreach(FieldTile f in target.tile)
		{
			if(f.creature == null || !SingletonBehaviour<BattleScene>.current.IsEnemy(f.creature, null, target, null))
				continue;
			if(target.creature.isShooter && !f.creature.creature.isShooter)
			{
				priority += 1;
			}
			if(!target.creature.isShooter && f.creature.creature.isShooter)
			{
				if(target.GetEffectiveAttributes().effectiveSpeed == 2)
				{
					priority += 2;
				}
			}
		}
		if(!target.creature.isShooter)
		{
			ActionBase def = target.creature.GetDefaultAction();
			if(def == null)
			{
				return priority*100;
			}
			def.UpdateState();
			foreach(ActionTarget at in def.EnumerateCreatureTargets())
			{
				if(at.distanceToAct <= 0 || (at.distanceToAct != target.GetEffectiveAttributes().effectiveSpeed))
				{
					continue;
				}
				bool more_priority = false;
				// Acting first means the target has not finished its turn while the other has;
				// when both are in the same state, initiative order decides.
				if(target.hasFinishedTurn != at.stack.hasFinishedTurn)
				{
					more_priority = !target.hasFinishedTurn;
				}
				else
				{
					more_priority = BattleScene.CompareCreatureInitiative(target, at.stack) <= 0;
				}
				if(more_priority)
				{
					priority += at.stack.creature.isShooter ? 2 : 1;
				}
			}
		}
		return priority*100;
	}

	/// <summary>
	/// Scores each usable special ability of the mover and appends a candidate for every one that
	/// ends with a target. Each branch keys on class name or action type and fills priority,
	/// target, moveTo and memorize. Null, dummy and unavailable actions are skipped, and berserk
	/// movers use no specials.
	/// </summary>
	private void DecideSpecial(FieldTile mainTarget)
	{
		if(_moverAttributes.custom.Bool("berserk"))
		{
			return;
		}
		if(_mover.creature.specialActions == null || _mover.creature.specialActions.Length <= 0)
		{
			return;
		}
		for(int i = 0; i < _mover.creature.specialActions.Length; i++)
		{
			ActionBase action = null;
			action = _mover.creature.specialActions[i];
			if(action == null)
			{
				continue;
			}
			if(action is ActionDummy)
			{
				continue;
			}
			action.UpdateState();
			if(!action.IsAvailable())
			{
				continue;
			}
			int actionPriority = 0;
			FieldTile target = null;
			FieldTile moveTo = null;
			FieldTile memorize = null;
			string debugString = null;
			

            // Area attack: target damage capped at its total hit points, plus the splash ratio
            // times the capped damage of each adjacent hostile. The target is dropped when the
            // default action can hit it and deals more. Priority is 500 if the splash reaches at
            // least one hostile, else 100. Example: splash max 10 over damage max 40 gives a ratio
            // of 0.25.
            if (action.className == "MageMeteor")
            {
				ActionWaveSplash waveSplash = (ActionWaveSplash)action;
				Fix64 splashMult = (Fix64)waveSplash.splashDamage.maxValue / (Fix64)waveSplash.damage.maxValue;
				Fix64 temp_dmg = Fix64.Zero;
				foreach(var t in action.EnumerateCreatureTargets())
				{
					Fix64 dmg = Fix64.Min(action.GetAverageDamage(t.stack), (Fix64)t.stack.totalHitPoints);
					bool is_enm = false;
					foreach(var nbr in t.stack.tile)
					{
						if(nbr.creature == null || !IsEnemy(nbr.creature))
						{
							continue;
						}
						is_enm = true;
						dmg += splashMult * Fix64.Min(action.GetAverageDamage(nbr.creature), (Fix64)nbr.creature.totalHitPoints);
					}
					if(_defaultAction.CanTarget(t.stack.tile) && dmg < _defaultAction.GetAverageDamage(t.stack))
					{
						continue;
					}
					if(dmg > temp_dmg)
					{
						temp_dmg = dmg;
						actionPriority = is_enm ? 500 : 100;
						target = t.stack.tile;
						moveTo = null;
					}
				}
            }

            // Same scoring as the area attack above for the splash variant of this action type.
            if (action.className == "ImpSpecial")
			{
				ActionWaveSplashImp waveSplash = (ActionWaveSplashImp)action;
				Fix64 splashMult = (Fix64)waveSplash.splashDamage.maxValue / (Fix64)waveSplash.damage.maxValue;
				Fix64 temp_dmg = Fix64.Zero;
				foreach(var t in action.EnumerateCreatureTargets())
				{
					Fix64 dmg = Fix64.Min(action.GetAverageDamage(t.stack), (Fix64)t.stack.totalHitPoints);
					bool is_enm = false;
					foreach(var nbr in t.stack.tile)
					{
						if(nbr.creature == null || !IsEnemy(nbr.creature))
						{
							continue;
						}
						is_enm = true;
						dmg += splashMult * Fix64.Min(action.GetAverageDamage(nbr.creature), (Fix64)nbr.creature.totalHitPoints);
					}
					if(_defaultAction.CanTarget(t.stack.tile) && dmg < _defaultAction.GetAverageDamage(t.stack))
					{
						continue;
					}
					if(dmg > temp_dmg)
					{
						temp_dmg = dmg;
						actionPriority = is_enm ? 500 : 100;
						target = t.stack.tile;
						moveTo = null;
					}
				}
			}
            else if (action.className == "BarbarianFireWave")
            {
				DecideBarbarian(mainTarget, action, ref actionPriority, ref target, ref moveTo);
			}
            else if (action.className == "ChampionSwoop" || action.className == "HornedSpecial")
            {
				DecideChampion(mainTarget, action, ref actionPriority, ref target, ref moveTo);
            }
			else if(action.className == "FrogmanSpecial")
			{
				DecideFrogman(mainTarget, action, ref actionPriority, ref target, ref moveTo);
			}
			else if(action.className == "WizardLightningBolt")
			{
				DecideWizard(mainTarget, action, ref actionPriority, ref target, ref moveTo);
			}
			else if(action.className == "HammermanSpecial")
			{
				DecideHammerman(mainTarget, action, ref actionPriority, ref target, ref moveTo);
			}
			else if(action.className == "OrcShamanSummon" || action.className == "DruidSpawnThron" || action.className == "DemonologRandonSpawn")
			{
				DecideOrcShamanSummon(action, ref actionPriority, ref target, ref moveTo);
			}
			else if(action.className == "ChargeShot")
			{
				// Charged shot: becomes a self-targeted 500 candidate as soon as any living
				// hostile has total hit points of at least six times the floored charged-shot
				// average.
				ActionRangedCharged defAct = _defaultAction as ActionRangedCharged;
				if(defAct != null)
				{
					foreach(CreatureStack enemy in _enemies)
					{
						if(enemy == null || enemy.isDead)
						{
							continue;
						}
						Fix64 dmg = (Fix64)6 * Fix64.Floor(CreatureStack.CalculateDamageData(enemy, _mover, defAct, defAct.chargedDamage, Fix64.One).average);
						if((Fix64)enemy.totalHitPoints >= dmg)
						{
							actionPriority = 500;
							target = _mover.tile;
							moveTo = null;
							break;
						}
					}
				}
			}
			else if(action.className == "NeophyteBuff")
			{
				// Support buff. Each targetable ally is weighted 1/(1 + |count/startCount −
				// 0.75|), the mover itself 0.25, and one is drawn by weight. Priority is floor(300
				// × candidates / weight sum). Example: weights 1 (75 % left) and 0.8 (full) give a
				// sum of 1.8 and priority 333.
				List<CreatureStack> ps = scene.currentPlayer.aliveArmy;
				List<KeyValuePair<FieldTile, float>> prs = new List<KeyValuePair<FieldTile, float>>(ps.Count);
				float sum = 0f;
				for(int j = 0; j < ps.Count; j++)
				{
					CreatureStack stack = ps[j];
					if(!action.CanTarget(stack.tile))
					{
						continue;
					}
					float pr = stack != _mover ? 1f / (1 + Mathf.Abs((float)stack.count / stack.startCount - 0.75f)) : 0.25f;
					sum += pr;
					prs.Add(new KeyValuePair<FieldTile, float>(stack.tile, pr));
				}
				if(prs.Count > 0 && sum > Mathf.Epsilon)
				{
					float rnd = sum * random.value;
					for(int j = 0; j < prs.Count; j++)
					{
						if(rnd <= prs[j].Value)
						{
							actionPriority = Mathf.FloorToInt(300 * prs.Count/ sum);
							target = prs[j].Key;
							moveTo = null;
							break;
						}
						rnd -= prs[j].Value;
					}
				}
			}
			else if(action.className == "InfernalSpecialSpot")
			{
				DecideInfernalSpot(mainTarget, action, ref actionPriority, ref target, ref moveTo);
			}
			else if(action.className == "MonkTeleport" || action.className == "GhostDreadfulTeleport" || action.className == "ArchdemonTeleport")
			{
				DecideTeleport(mainTarget, action, ref actionPriority, ref target, ref moveTo);
			}
			else if(action.className == "DragonTeleportDamage")
			{
				DecideBlackDragon(mainTarget, action, ref actionPriority, ref target, ref moveTo);
			}
			else if(action.className == "DragonTeleportWave")
			{
				DecideDragonTeleportWave(mainTarget, action, ref actionPriority, ref target, ref moveTo);
			}
			else if(action.className == "DragonTeleport")
			{
				DecideTeleportDragon(mainTarget, action, ref actionPriority, ref target, ref moveTo);
			}
			else if(action.className == "GhostShooterTeleport")
			{
				DecideTeleportRanged(mainTarget, action, ref actionPriority, ref target, ref moveTo, ref memorize, ref debugString);
			}
			else if(action.className == "PirateGirlJump")
			{
				DecidePirateGirlJump(mainTarget, action, ref actionPriority, ref target, ref moveTo, ref memorize, ref debugString);
			}
			else if(action.className == "HolyWave" || action.className == "ToughGuyCry" || action.className == "BlademasterWave")
			{
				// Wave ability. A breadth-first walk over free tiles from the mover evaluates
				// every tile it can stand on. Each tile is scored by the summed expected damage to
				// its adjacent hostiles, and the best tile becomes both target and moveTo.
				// Priority is 300 × waveDamage / main attack damage, or 1000 when there is no main
				// damage. Example: wave 60 against main 40 gives 450.
				Fix64 mainDmg = Fix64.Zero;
				if(_defaultAction && mainTarget && mainTarget.creature && !mainTarget.creature.isDead)
				{
					mainDmg = _defaultAction.GetAverageDamage(mainTarget.creature);
				}
				
				Field field = scene.field;
				UtilityMap utilityMap = scene.AcquireUtilityMap();
				int pointsLeft = _moverActionPoints;
				
				IntVector2 it = _mover.tile.index;
				utilityMap.map[it.x, it.y].value = 0;
				utilityMap.map[it.x, it.y].marked = true;
				utilityMap.queue.Enqueue(it);
				
				Fix64 waveDmgTotal = Fix64.Zero;

				while(utilityMap.queue.Count > 0)
				{
					it = utilityMap.queue.Dequeue();
					
					int waveLength = utilityMap.map[it.x, it.y].value + 1;
					
					Fix64 waveDmg = Fix64.Zero;
					
					for(int j = 0; j < 6; j++)
					{
						IntVector2 n = it + Utilities.Directions[j];
						FieldTile t = field.GetTileAtIndex(n);
						if(t == null || utilityMap.map[n.x, n.y].marked)
						{
							continue;
						}
						if(t.creature && IsEnemy(t.creature))
						{
							waveDmg += action.GetAverageDamage(t.creature);
						}
						if(!t.IsFreeFor(_mover))
						{
							continue;
						}
						utilityMap.map[n.x, n.y].marked = true;
						// Only tiles closer than the action points are expanded and therefore
						// scored. Example: with 3 points, tiles at distances 1 and 2 are evaluated
						// and those at 3 are only marked.
						if(pointsLeft > waveLength)
						{
							utilityMap.map[n.x, n.y].value = waveLength;
							utilityMap.queue.Enqueue(n);
						}
					}
					if(waveDmg > waveDmgTotal)
					{
						actionPriority = mainDmg > Mathf.Epsilon.ToFix64() ? (int)(long)Fix64.Round((Fix64)300 * waveDmg / mainDmg) : 1000;
						target = field.GetTileAtIndex(it);
						moveTo = target;
						waveDmgTotal = waveDmg;
					}
				}
				scene.ReleaseUtilityMap(utilityMap);
			}
			else if(action.className == "SpawnCyclopsStone")
			{
				DecideSpawnCyclopsStone(mainTarget, action, ref actionPriority, ref target, ref moveTo);
			}
			else if(action.className == "SpawnDiggerStone")
			{
				((action as ActionTargetedSpawnDiggerStone)).side = PlayerSide.Player;
				DecideSpawnDiggerStone(mainTarget, action, ref actionPriority, ref target, ref moveTo);
			}
            else if(action.className == "ArtieferTrapSpawn")
            {
				DecideSpawnArtificerTrap(mainTarget, action, ref actionPriority, ref target, ref moveTo);
			}
            else if(action.className == "WandererVampiricHeal")
            {
				DecideWandererVampiric(mainTarget, action, ref actionPriority, ref target, ref moveTo);
			}
            else if(action.className == "WatchmanSpecialRaise")
            {
				DecideSkeletonHardRaise(action, ref actionPriority, ref target, ref moveTo);
			}
            else if(action.className == "ThrowEnemyBack")
            {
				DecideOutlawAbility(action, ref actionPriority, ref target, ref moveTo);
			}
            else if(action.className == "ThiefKingControl" || action.className == "PossessedControl" || action.className == "DemonessControl")
            {
				// Control ability: needs at least two targetable hostile stacks, then picks one
				// uniformly at random with priority 500.
				List<CreatureStack> target_list = null;
				for(int ind = 0; ind < _enemies.Count; ind++)
				{
					if(action.CanTarget(_enemies[ind].tile))
					{
						if(target_list == null)
						{
							target_list = new List<CreatureStack>(3);
						}
						target_list.Add(_enemies[ind]);
					}
				}

				if(target_list != null && target_list.Count > 1)
				{
					actionPriority = 500;
					target = target_list[random.Range(0, target_list.Count)].tile;
					moveTo = null;
					target_list.Clear();
				}
            }
            else if (action.className == "ShipboyShot")
			{
				DecideShipboyShot(action, ref actionPriority, ref target, ref moveTo);
 			}
            else if (action.className == "GoblingSlingInsidiousShot")
            {
				// Self-targeted 500 candidate only when no hostile stands next to the mover.
				bool no_eng = true;
				foreach(FieldTile n in _mover.tile)
				{
					if(n == null || n.creature == null || !scene.IsEnemy(_mover, null, n.creature, null))
					{
						continue;
				 	}
				 	no_eng = false;
				}
				if(no_eng)
				{
					actionPriority = 500;
					target = _mover.tile;
					moveTo = null;
				}
            }
			else if(action as ActionHeal != null)
            {
				float pr = 0f;
				int totalHeal = ((ActionHeal)action).value * _mover.count;
				if(totalHeal == 0)
					break;
				foreach(var t in action.EnumerateCreatureTargets())
				{
					if(!action.CanTarget(t.stack.tile))
						continue;
					float eval = 1f;
					ActionHeal healAction = action as ActionHeal;
					if(healAction.mode == CreatureStackHealing.HitPointsOnly)
					{
						eval = (float)Mathf.Min(t.stack.GetEffectiveAttributes().maxHitPoints - t.stack.hitPoints, totalHeal)/totalHeal;
					}
					else if(healAction.mode == CreatureStackHealing.Resurrect)
					{
						eval = (float)Mathf.Min((t.stack.startCount - t.stack.count + 1)* t.stack.GetEffectiveAttributes().maxHitPoints - t.stack.hitPoints, totalHeal)/totalHeal;
					}
					if(eval > pr)
					{
						pr = eval;
						target = t.stack.tile;
						moveTo = t.distanceToAct > 0 ? t.positionToAct : null;
					}
					actionPriority = pr > 0.95f ? 300 : (int)Mathf.Floor(50f*pr);
				}
            }
			else if(action.className == "AlchemistBuff")
			{
				// Same absorption scoring as the heal branch, using the alchemist action's value
				// and mode; a zero total also ends the loop over special actions.
				ActionRandomEffectAlchemist actionRand = action as ActionRandomEffectAlchemist;
				float pr = 0f;
				int totalHeal = actionRand.value * _mover.count;
				if(totalHeal == 0)
					break;
				foreach(var t in action.EnumerateCreatureTargets())
				{
					if(!action.CanTarget(t.stack.tile))
						continue;
					float eval = 1f;
					if(actionRand.mode == CreatureStackHealing.HitPointsOnly)
					{
						eval = (float)Mathf.Min(t.stack.GetEffectiveAttributes().maxHitPoints - t.stack.hitPoints, totalHeal)/totalHeal;
					}
					else if(actionRand.mode == CreatureStackHealing.Resurrect)
					{
						eval = (float)Mathf.Min((t.stack.startCount - t.stack.count + 1)* t.stack.GetEffectiveAttributes().maxHitPoints - t.stack.hitPoints, totalHeal)/totalHeal;
					}
					if(eval > pr)
					{
						pr = eval;
						target = t.stack.tile;
						moveTo = t.distanceToAct > 0 ? t.positionToAct : null;
					}
					actionPriority = pr > 0.95f ? 300 : (int)Mathf.Floor(50f*pr);
				}
			}
            else if (action.className == "ButcherHook")
            {
				DecideButcherAbility(action, ref actionPriority, ref target, ref moveTo);
            }
            else if (action.className == "SeaDevilSilence")
            {
				DecideSeaDevilSilence(action, ref actionPriority, ref target, ref moveTo);
            }
            else if (action.className == "SeaDevilBossSilence")
            {
                DecideSeaDevilBossSilence(action, ref actionPriority, ref target, ref moveTo);
            }
            else if (action.className == "SkeletonHardRaise")
            {
                DecideSkeletonHardRaise(action, ref actionPriority, ref target, ref moveTo);
            }
            else if(action.className == "SkeletonBottleHeal")
            {
				DecideSkeletonBottleHeal(action, ref actionPriority, ref target, ref moveTo);
            }
            else if (action.className == "JarlCall")
            {
				DecideJarlCall(mainTarget, action, ref actionPriority, ref target, ref moveTo);
            }
            else if(action as ActionBuff != null)
			{
				ActionBuff buff = action as ActionBuff;
				if(buff.className == "FairyDispel")
				{
					// Each buff is matched by class name below. The first group of checks are
					// independent ifs, and the rest form one else-if chain.
					DecideFairyTarget(mainTarget, buff, ref actionPriority, ref target, ref moveTo);
				}
				
				if(buff.className == "DemonOrder")
				{
					FindBuffTargetsCheckFaction(_mover.creature, 3, ref actionPriority, ref target, ref moveTo);
				}
				
				if(buff.className == "BrigadierMotivation")
				{
					FindBuffTargets(_mover.creature, 2, ref actionPriority, ref target, ref moveTo);
				}

				if(buff.className == "CalypsoHypnosis")
				{
					DecideCalypsoHypnosis(mainTarget, buff, ref actionPriority, ref target, ref moveTo);
				}

				if(buff.className == "DriadSleep")
				{
					DecideDriadSleep(buff, ref actionPriority, ref target, ref moveTo);
				}

				// Damage-over-time buffs pick the target with the highest CalculateTargetPriority
				// value. Priority is 1000 × k, the squared kill ratio. Example: 50 total hit
				// points against 100 average damage gives k = 0.25 and priority 250.
				if(buff.className == "PyroBurn" || buff.className == "GhostIceGrip")
				{
					Fix64 value = -Fix64.One;
					foreach(ActionTarget at in buff.EnumerateCreatureTargets())
					{
						PriorityPair ptarget = CalculateTargetPriority(action, at.stack, null);
						if(ptarget.value > value)
						{
							value = ptarget.value;
							actionPriority = (int)(long)Fix64.Floor((Fix64)1000 * ptarget.k);
							target = at.stack.tile;
							moveTo = at.distanceToAct > 0 ? at.positionToAct : null;
						}
					}
				}
				else if (buff.className == "MercenaryBurst")
				{
					// Burst: self-targeted 500 when any hostile is reachable within the boosted
					// action points.
					ActionBase defAct = _mover.creature.GetDefaultAction();
					int speed = _moverActionPoints + ((BurstEffect)buff.effect).speedBonus;
					foreach(CreatureStack enemy in _enemies)
					{
						FieldTile neighbor;
						int dist = defAct.GetDistanceToAct(enemy.tile, out neighbor);
						if(dist >= 0 && dist < speed)
						{
							actionPriority = 500;
							target = _mover.tile;
							moveTo = null;
						}
					}
				}
				else if(buff.className == "BearMad" || buff.className == "RiderSpurt")
				{
					// Speed buff: self-targeted 500 when the main target is reachable within
					// action points plus the effect's bonus. The target is memorized for the next
					// decision.
					ActionBase defAct = _mover.creature.GetDefaultAction();
					SpeedEffect effect = buff.effect as SpeedEffect;
					
					int speed = _moverActionPoints;
					if(effect)
					{
						speed += effect.bonus;
					}
					
					if(mainTarget)
					{
						FieldTile neighbor;
						int dist = defAct.GetDistanceToAct(mainTarget, out neighbor);
						if(dist >= 0 && dist < speed)
						{
							actionPriority = 500;
							target = _mover.tile;
							moveTo = null;
							memorize = mainTarget;
						}
					}
				}
				else if(buff.className == "BearSleep")
				{
					// Sleep is not considered while a target is memorized. It triggers at 500 when
					// the top creature has at most half its maximum hit points, or after two
					// consecutive hits with a physical-damage enemy present. It moves first to an
					// adjacent tile free of enemy contact when DecideBearSleep finds one.
					object memorizedIntruder;
					if(_mover.scriptData.TryGetValue("memorizedTarget", out memorizedIntruder))
					{
						continue;
					}
					
					bool hasMeleeAttozsst = false;
					FieldTile optimalTile = null;
					foreach(CreatureStack enemy in _enemies)
					{
						if(!enemy.creature.defaultAction)
						{
							continue;
						}
						
						if(enemy.creature.defaultAction.GetDamageInput(_mover.tile).type == ActionDamageType.Physical)
						{
							hasMeleeAttozsst = true;
						}
					}
					
					DecideBearSleep(ref optimalTile);
					
					if(_moverAttributes.maxHitPoints >= 2 * _mover.hitPoints)
					{
						actionPriority = 500;
						target = optimalTile != null ? optimalTile : _mover.tile;
						moveTo = optimalTile;
					}
					else if(_mover.consequentDamagesTaken >= 2 && hasMeleeAttozsst)
					{
						actionPriority = 500;
						target = optimalTile != null ? optimalTile : _mover.tile;
						moveTo = optimalTile;
					}
				}
				else if(buff.className == "OgreRage")
				{
					ActionBase defAct = _mover.creature.GetDefaultAction();
					
					if(mainTarget)
					{
						FieldTile neighbor;
						int dist = defAct.GetDistanceToAct(mainTarget, out neighbor);
						if(dist >= 0 && dist < _moverActionPoints)
						{
							actionPriority = 500;
							target = _mover.tile;
							moveTo = null;
							memorize = mainTarget;
						}
					}
				}
				else if(buff.className == "HunterVulner")
				{
					// Vulnerability curse: picks the stack that hostile attackers could damage
					// most over the effect's turns with damage multiplied by 1 + factor. Priority
					// is 100 per stack hostile to the target, and the target is memorized.
					int turns = ((CurseEffect)buff.effect2.effect).turns;
					float factor = ((CurseEffect)buff.effect2.effect).factor;
					FixMath.NET.Fix64 target_dmg = -Fix64.Zero;
					
					foreach(var t in buff.EnumerateCreatureTargets())
					{
						if(!buff.CanTarget(t.stack.tile))
						{
							continue;
						}
							
						Fix64 dmg = Fix64.Zero;
						int targets = 0;
						foreach(CreatureStack enemy in SingletonBehaviour<BattleScene>.current.aliveCreatures)
						{
							if(!SingletonBehaviour<BattleScene>.current.IsEnemy(enemy, null, t.stack, null))
							{
								continue;
							}
							targets += 1;
							for(int c = 0; c < turns; c++)
							{
								if(CanToAttack(enemy, t.stack, c+1))
								{
									dmg += GetDamageMultFactor(enemy, t.stack, Fix64.One + factor.ToFix64());
								}
							}
						}
						
						if(target_dmg < dmg)
						{
							target_dmg = dmg;
							target = t.stack.tile;
							memorize = target;
							actionPriority = targets * 100;
						}
					}
				}
				else if(buff.className == "ArcherVagabondBoost")
				{
					int newSpeed = ((SpeedEffect)buff.effect).bonus;
					DecideArcherVagabondBoost(_moverActionPoints + newSpeed, ref actionPriority, ref target, ref moveTo);
				}
				else if(buff.className == "GoblinBoot")
				{
					int newSpeed = ((SpeedEffect)buff.effect).bonus;
					DecideGoblinBoot(mainTarget, _moverActionPoints + newSpeed, ref actionPriority, ref target, ref moveTo);
				}
				else if(buff.className == "CerberusBuff")
				{
					int newSpeed = ((SpeedEffect)buff.effect).bonus;
					DecideCerberusnBoot(mainTarget, _moverActionPoints + newSpeed, ref actionPriority, ref target, ref moveTo);
				}
				else if(buff.className == "GolemSnowFrozenSkin" || buff.className == "GolemFireShield")
				{
					// Golem defense: 500 after two consecutive hits. Otherwise 500 when any enemy
					// is within reach at the possibly penalised speed, or a shooter sits exactly
					// at that distance.
					if(_mover.consequentDamagesTaken >= 2)
					{
						actionPriority = 500;
						target = _mover.tile;
						moveTo = null;
					}
					else if(_moverAttributes.effectiveSpeed > 0)
					{
						ActionBase defAct = _mover.creature.GetDefaultAction();
						// The frozen-skin variant plans with its speed penalty applied, never
						// below 1. Example: 4 points with penalty 2 gives 2; penalty 5 gives 1.
						int mySpeed = buff.className == "GolemSnowFrozenSkin" ? Mathf.Max(1, _moverActionPoints - ((GolemDefenseEffect)buff.effect).speedPenalty) : _moverActionPoints;
						
						foreach(CreatureStack enemy in _enemies)
						{
							FieldTile neighbor;
							int dist = defAct.GetDistanceToAct(enemy.tile, out neighbor);
							
							if(dist >= 0)
							{
								if(dist < mySpeed || (enemy.tile.creature != null && enemy.tile.creature.creature.isShooter && dist == mySpeed))
								{
									actionPriority = 500;
									target = _mover.tile;
									moveTo = null;
								}
							}
						}
					}
				}
				else if(buff.className == "Freeze" || buff.className == "ElementalistRoots" || buff.className == "ThornRoots")
				{
					// Immobilising buffs score each mobile target. A shooter adds 1 per adjacent
					// non-hostile melee stack, and a melee stack adds 2 per adjacent non-hostile
					// shooter. A melee target also adds 2 or 1 per stack it could reach and act
					// before. The highest score wins, ties going to the stronger stack, with
					// priority 100 × score.
					int maxPr = 0;
					int power = 0;

					foreach(ActionTarget at in buff.EnumerateCreatureTargets())
					{
						if(at.stack.GetEffectiveAttributes().effectiveSpeed == 0)
						{
							continue;
						}
						
						int pr = 0;
						
						foreach(FieldTile f in at.stack.tile)
						{
							if(f.creature == null || IsEnemy(f.creature))
								continue;
							if(at.stack.creature.isShooter && !f.creature.creature.isShooter)
							{
								pr += 1;
							}
							if(!at.stack.creature.isShooter && f.creature.creature.isShooter)
							{
								pr += 2;
							}
						}
						
						if(!at.stack.creature.isShooter)
						{
							ActionBase def = at.stack.creature.GetDefaultAction();
							if(def == null)
							{
								// A melee target without a default action ends the whole
								// special-ability evaluation here, so later special actions are
								// not scored this turn.
								return;
							}
							def.UpdateState();
							foreach(ActionTarget att in def.EnumerateCreatureTargets())
							{
								if(att.distanceToAct <= 0)
								{
									continue;
								}
								bool more_priority = false;
								if(at.stack.hasFinishedTurn != att.stack.hasFinishedTurn)
								{
									more_priority = !at.stack.hasFinishedTurn;
								}
								else
								{
									more_priority = BattleScene.CompareCreatureInitiative(at.stack, att.stack) <= 0;
								}
								if(more_priority)
								{
									pr += att.stack.creature.isShooter ? 2 : 1;
								}
							}
						}
						
						if(pr == 0)
							continue;
						
						if(pr > maxPr || (pr == maxPr && at.stack.power > power))
						{
							maxPr = pr;
							power = at.stack.power;
							actionPriority = 100 * pr;
							target = at.stack.tile;
							moveTo = at.positionToAct;
						}
					}
				}
				else if(buff.className == "JinnSlash")
				{
					// Armor-piercing slash prefers the target with the highest combined defense. A
					// target is skipped when its hit points are under half the average damage and
					// also under the ratio of the current best.
					Fix64 value = -Fix64.One;
					Fix64 percent = Fix64.Zero;
					foreach(ActionTarget at in buff.EnumerateCreatureTargets())
					{
						Fix64 averageDamage = buff.GetAverageDamage(at.stack);
						Fix64 p = averageDamage > Mathf.Epsilon.ToFix64() ? (Fix64)at.stack.totalHitPoints / averageDamage : Fix64.One;
						if(p < (Fix64)1/(Fix64)2 && p < percent)
						{
							continue;
						}
						
						CreatureAttributes attr = at.stack.GetEffectiveAttributes();
						Fix64 def = (Fix64)attr.magicalDefense * attr.magicalDefenseFactor + (Fix64)attr.physicalDefense * attr.physicalDefenseFactor;
						if(def > value)
						{
							actionPriority = 500;
							target = at.stack.tile;
							moveTo = at.positionToAct;
							value = def;
							percent = p;
						}
					}
				}
				else if(buff.className == "PeasantRage")
				{
					// Rage: self-targeted 500 when a path to the main target exists and is shorter
					// than the action points. int.MaxValue from GetDistance means no path.
					CreatureAction defAct = _mover.creature.defaultAction;
					if(defAct != null && mainTarget)
					{
						int dist = scene.GetDistance(_mover.tile.index, mainTarget.index, _mover);
						if(dist == int.MaxValue)
						{
							dist = -1;
						}
						if(dist >= 0 && dist < _moverActionPoints)
						{
							actionPriority = 500;
							target = _mover.tile;
							moveTo = null;
							memorize = mainTarget;
						}
					}
				}
				else if(buff.className == "GoblinBeerBrew")
				{
					if(mainTarget)
					{
						int dist = scene.GetDistance(_mover.tile.index, mainTarget.index, _mover);
						if(dist == int.MaxValue)
						{
							dist = -1;
						}
						// Brew allows one tile more than the action points before triggering.
						if(dist >= 0 && dist <= _moverActionPoints + 1)
						{
							actionPriority = 500;
							target = _mover.tile;
							moveTo = null;
							memorize = mainTarget;
						}
					}
				}
			}
			else if(action as ActionBuffMass != null)
			{
				// Mass buffs are matched on both the mover's class and the buff's class. Most need
				// at least two receivers for 500 and fall back to 10 for a single receiver.
				ActionBuffMass buff_mas = action as ActionBuffMass;
				if(_mover.creature.metadata.className == "ArcherBandit" && buff_mas.className == "Whistle")
				{
					ActionBuffAll actionBuff = (ActionBuffAll)buff_mas;
					int receiverCount = FindMassBuffTargets(actionBuff, 2);
					if(receiverCount >= 2)
					{
						actionPriority = 500;
						target = _mover.tile;
						moveTo = null;
					}
				}
				if(_mover.creature.metadata.className == "WulfLeader" && buff_mas.className == "Howl")
				{
					actionPriority = 500;
					target = _mover.tile;
					moveTo = null;
				}
				if(buff_mas.className == "YetiSnowball")
				{
					actionPriority = 500;
					target = _mover.tile;
					moveTo = null;
				}
				if(_mover.creature.metadata.className == "Orc" && buff_mas.className == "OrcCry")
				{
					ActionBuffAll actionBuff = (ActionBuffAll)buff_mas;
					int receiverCount = FindMassBuffTargets(actionBuff, 2);
					if(receiverCount > 0)
					{
						actionPriority = receiverCount > 1 ? 500 : 10;
						target = _mover.tile;
						moveTo = null;
					}
				}
				if(_mover.creature.metadata.className == "Bosun" && buff_mas.className == "BosunSpeed")
				{
					ActionBuffAll actionBuff = (ActionBuffAll)buff_mas;
					int receiverCount = FindMassBuffTargets(actionBuff, 2);
					if(receiverCount > 0)
					{
						actionPriority = receiverCount > 1 ? 500 : 10;
						target = _mover.tile;
						moveTo = null;
					}
				}
				if(_mover.creature.metadata.className == "Bard" && buff_mas.className == "BardBuff")
				{
					ActionBuffRandom actionBuff = (ActionBuffRandom)buff_mas;
					int receiverCount = FindMassBuffTargetsRandom(actionBuff, 2);
					if(receiverCount > 0)
					{
						actionPriority = receiverCount > 1 ? 500 : 10;
						target = _mover.tile;
						moveTo = null;
					}
				}
				if(_mover.creature.metadata.className == "Archdemon" && buff_mas.className == "ArchdemonSpecial")
				{
					ActionBuffRandom actionBuff = (ActionBuffRandom)buff_mas;
					int receiverCount = FindMassBuffTargetsEnemy(actionBuff, 2);
					if(receiverCount > 0)
					{
						actionPriority = receiverCount > 1 ? 500 : 10;
						target = _mover.tile;
						moveTo = null;
					}
				}
			}
			else if(action as ActionRanged != null)
			{
				PriorityPair temp_target;
				Fix64 value = -Fix64.One;
				foreach(ActionTarget at in action.EnumerateCreatureTargets())
				{
					temp_target = CalculateTargetPriority(action, at.stack, null);
					if(temp_target.value > value)
					{
						value = temp_target.value;
						actionPriority = (int)(long)Fix64.Floor((Fix64)1000 * temp_target.k);
						target = at.stack.tile;
						moveTo = at.distanceToAct > 0 ? at.positionToAct : null;
					}
				}
			}
			else if(action as ActionMelee != null)
			{
				ActionMeleeHalf ha = action as ActionMeleeHalf;
				
				if(ha != null)
				{
					Fix64 value = -Fix64.One;
					foreach(ActionTarget at in action.EnumerateCreatureTargets())
					{
						// The half-damage melee special ignores targets whose army weight exceeds
						// the mover's weight multiplied by leadershipFactor.
						if(at.stack.creature.metadata.leadership * at.stack.count > _mover.creature.metadata.leadership * ha.leadershipFactor * _mover.creature.stack.count)
						{
							continue;
						}
						
						PriorityPair temp_target = CalculateTargetPriority(action, at.stack, null);
						if(temp_target.value > value)
						{
							value = temp_target.value;
							actionPriority = (int)(long)Fix64.Floor((Fix64)1000 * temp_target.k);
							target = at.stack.tile;
							moveTo = at.distanceToAct > 0 ? at.positionToAct : null;
						}
					}
				}
				else
				{
					// Vampiric aura is skipped entirely while the stack is at full strength,
					// meaning its total equals startCount × maximum hit points.
					if(action is ActionMeleeVampiricAura && _mover.totalHitPoints == _mover.startCount * _moverAttributes.maxHitPoints)
					{
						continue;
					}
					
					PriorityPair temp_target;
					Fix64 value = -Fix64.One;
					foreach(ActionTarget at in action.EnumerateCreatureTargets())
					{
						// Shooters, except the one with the excluded name, do not walk to use a
						// melee special.
						if(at.distanceToAct > 0 && _mover.creature.isShooter && _mover.creature.name != "Undertaker")
							continue;
						temp_target = CalculateTargetPriority(action, at.stack, null);
						if(temp_target.value > value)
						{
							value = temp_target.value;
							actionPriority = (int)(long)Fix64.Floor((Fix64)1000 * temp_target.k);
							target = at.stack.tile;
							moveTo = at.distanceToAct > 0 ? at.positionToAct : null;
						}
					}
				}
			}
			
			if(target != null)
			{
				_possibleActions.Add(new PossibleAction
				{
					action = action,
					target = target,
					moveTo = moveTo,
					priority = actionPriority,
					memorize = memorize,
				});
			}
		}
	}

	/// <summary>
	/// Hypnosis. Each target is valued by the buff's own damage; if that does not kill and the
	/// effect can apply to a non-berserk target, the damage the target would deal to the other
	/// targetable stacks is added, weighted by the berserk distance table and normalised. The value
	/// is capped at total hit points, dropped when the plain attack would do more, and the best
	/// target gets 500.
	/// </summary>
	private void DecideCalypsoHypnosis(FieldTile mainTarget, ActionBuff specialBuff, ref int actionPriority, ref FieldTile target, ref FieldTile from)
	{
		List<CreatureStack> enms = new List<CreatureStack>();
		Fix64 dmg2;
		Fix64 temp_dmg = Fix64.Zero;
		Fix64 sm;
		Fix64[] prs;
		int dist;
		int state;
		DamageInput damage = specialBuff.damage.CreateDamageInput(Fix64.One);
		actionPriority = 0;
		target = null;
		from = null;
		foreach(ActionTarget at in specialBuff.EnumerateCreatureTargets())
		{
			enms.Add(at.stack);
		}
		prs = new Fix64[enms.Count];
		
		for (int i=0; i< enms.Count; i++)
		{
			dmg2 = CreatureStack.CalculateDamageDataWithEffects(enms[i], _mover, _mover.count, specialBuff, damage).average;
			if(dmg2 < (Fix64)enms[i].totalHitPoints)
			{
				if(specialBuff.effect2.effect.CanAffect(enms[i]) && !enms[i].GetEffectiveAttributes().custom.Bool("berserk"))
				{
					sm = Fix64.Zero;
					for (int j=0; j< enms.Count; j++) { if(i == j) continue;
						dist = scene.GetDistance(enms[i].tile.index, enms[j].tile.index, enms[i]);
						state = Mathf.Clamp(dist -1, 0, Tables.WeightBerserkMode.Length-1);
						prs[j] = (Fix64)Tables.WeightBerserkMode[state];
						sm += prs[j];
					}
					ActionBase act = enms[i].creature.defaultAction;
					for (int j=0; j< enms.Count; j++) { if(i == j) continue;
						dmg2 += prs[j] / sm * act.GetAverageDamage(enms[j]);
					}
				}
			}
			if(dmg2 >= (Fix64)enms[i].totalHitPoints)
			{
				dmg2 = (Fix64)enms[i].totalHitPoints;
			}
			if(_defaultAction.CanTarget(enms[i].tile))
			{
				if(dmg2 < _defaultAction.GetAverageDamage(enms[i]))
				{
					continue;
				}
			}
			
			if(dmg2 > temp_dmg)
			{
				temp_dmg = dmg2;
				actionPriority = 500;
				target = enms[i].tile;
			}
		}
	}

	/// <summary>
	/// Chain lightning with three damage tiers: the primary hit, each secondary within radius, and
	/// the average of tertiaries within radius of that secondary. The secondary terms are averaged
	/// and added to the primary. Example: primary 30 with secondaries 10 + 4 and 8 + 0 gives (14 +
	/// 8)/2 = 11, for 41 in total. Every hit is capped at its stack's total hit points.
	/// </summary>
	private void DecideWizard(FieldTile mainTarget, ActionBase special, ref int actionPriority, ref FieldTile target, ref FieldTile from)
	{
		ActionDamage[] dmg = ((ActionLightningBolt)special).damage;
		int radius = ((ActionLightningBolt)special).radius;
		target = null;
		from = null;
		actionPriority = 0;

		if (dmg.Length != 3) return;
		List<CreatureStack> enms = new List<CreatureStack>();
		foreach(CreatureStack neighbor in SingletonBehaviour<BattleScene>.current.aliveCreatures)
		{
			if(neighbor == null || neighbor.isDead || !SingletonBehaviour<BattleScene>.current.IsEnemy(_mover, null, neighbor, null))
			{
				continue;
			}
			enms.Add(neighbor);
		}
		int c = enms.Count;
		// Pairwise path distances between hostile stacks, filled symmetrically once and reused by
		// the nested loops.
		int [,] distances = new int[c, c];
		for(int k = 0; k < c; k++)
		{
			for(int j = k+1; j < c; j++)
			{
				distances[k,j] = SingletonBehaviour<BattleScene>.current.GetDistance(enms[k].tile.index, enms[j].tile.index, null);
				distances[j,k] = distances[k,j];
			}
		}
		Fix64 direct_dmg;
		Fix64 temp_dmg = Fix64.Zero;
		int dist;
		for(int k = 0; k < c; k++)
		{
			DamageInput damage = dmg[0].CreateDamageInput(Fix64.One);
			direct_dmg = Fix64.Min((Fix64)enms[k].totalHitPoints, CreatureStack.CalculateDamageDataWithEffects(enms[k], _mover, _mover.count, special, damage).average);
			Fix64 net_dmg = Fix64.Zero;
			int net_count = 0;
			for(int r = 0; r < c; r++)
			{
				if(k == r)
				{
					continue;
				}
				dist = distances[k, r];
				if(dist > radius)
				{
					continue;
				}
				int third = 0;
				Fix64 third_dmg = Fix64.Zero;
				for(int st = 0; st < c; st++)
				{
					if(k == st || r == st)
					{
						continue;
					}
					dist = distances[r, st];
					if(dist > radius)
					{
						continue;
					}
					damage = dmg[2].CreateDamageInput(Fix64.One);
					third_dmg += Fix64.Min((Fix64)enms[st].totalHitPoints, CreatureStack.CalculateDamageDataWithEffects(enms[st], _mover, _mover.count, special, damage).average);
					third += 1;
				}
				damage = dmg[1].CreateDamageInput(Fix64.One);
				net_dmg += Fix64.Min((Fix64)enms[r].totalHitPoints, CreatureStack.CalculateDamageDataWithEffects(enms[r], _mover, _mover.count, special, damage).average);
				if(third > 0)
				{
					net_dmg += third_dmg/(Fix64)third;
				}
				net_count += 1;
			}
			if(net_count > 0)
			{
				direct_dmg += net_dmg/(Fix64)net_count;
			}
			if(_defaultAction.CanTarget(enms[k].tile))
			{
				if(direct_dmg < _defaultAction.GetAverageDamage(enms[k]))
				{
					continue;
				}
			}
			if(direct_dmg > temp_dmg)
			{
				temp_dmg = direct_dmg;
				target = enms[k].tile;
				from = null;
				actionPriority = 500;
			}
		}
	}

	/// <summary>
	/// Same three-tier chain scoring as DecideWizard, using the lightning-bolt damage tiers and
	/// radius of this action.
	/// </summary>
	private void DecideHammerman(FieldTile mainTarget, ActionBase special, ref int actionPriority, ref FieldTile target, ref FieldTile from)
	{
		ActionDamage[] dmg = ((ActionLightningBolt)special).damage;
		int radius = ((ActionLightningBolt)special).radius;
		target = null;
		from = null;
		actionPriority = 0;
		List<CreatureStack> enms = new List<CreatureStack>();
		foreach(CreatureStack neighbor in SingletonBehaviour<BattleScene>.current.aliveCreatures)
		{
			if(neighbor == null || neighbor.isDead || !SingletonBehaviour<BattleScene>.current.IsEnemy(_mover, null, neighbor, null))
			{
				continue;
			}
			enms.Add(neighbor);
		}
		int c = enms.Count;
		int [,] distances = new int[c, c];
		for(int k = 0; k < c; k++)
		{
			for(int j = k+1; j < c; j++)
			{
				distances[k,j] = SingletonBehaviour<BattleScene>.current.GetDistance(enms[k].tile.index, enms[j].tile.index, null);
				distances[j,k] = distances[k,j];
			}
		}
		Fix64 direct_dmg;
		Fix64 temp_dmg = Fix64.Zero;
		int dist;
		for(int k = 0; k < c; k++)
		{
			DamageInput damage = dmg[0].CreateDamageInput(Fix64.One);
			direct_dmg = Fix64.Min((Fix64)enms[k].totalHitPoints, CreatureStack.CalculateDamageDataWithEffects(enms[k], _mover, _mover.count, special, damage).average);
			Fix64 net_dmg = Fix64.Zero;
			int net_count = 0;
			for(int r = 0; r < c; r++)
			{
				if(k == r)
				{
					continue;
				}
				dist = distances[k, r];
				if(dist > radius)
				{
					continue;
				}
				int third = 0;
				Fix64 third_dmg = Fix64.Zero;
				for(int st = 0; st < c; st++)
				{
					if(k == st || r == st)
					{
						continue;
					}
					dist = distances[r, st];
					if(dist > radius)
					{
						continue;
					}
					damage = dmg[2].CreateDamageInput(Fix64.One);
					third_dmg += Fix64.Min((Fix64)enms[st].totalHitPoints, CreatureStack.CalculateDamageDataWithEffects(enms[st], _mover, _mover.count, special, damage).average);
					third += 1;
				}
				damage = dmg[1].CreateDamageInput(Fix64.One);
				net_dmg += Fix64.Min((Fix64)enms[r].totalHitPoints, CreatureStack.CalculateDamageDataWithEffects(enms[r], _mover, _mover.count, special, damage).average);
				if(third > 0)
				{
					net_dmg += third_dmg/(Fix64)third;
				}
				net_count += 1;
			}
			if(net_count > 0)
			{
				direct_dmg += net_dmg/(Fix64)net_count;
			}
			if(_defaultAction.CanTarget(enms[k].tile))
			{
				if(direct_dmg < _defaultAction.GetAverageDamage(enms[k]))
				{
					continue;
				}
			}
			if(direct_dmg > temp_dmg)
			{
				temp_dmg = direct_dmg;
				target = enms[k].tile;
				from = null;
				actionPriority = 500;
			}
		}
	}
	
	/// <summary>
	/// Takes the first tile in a column-by-column scan that the targeting accepts, that lies within
	/// radius plus base speed, and whose stack is below startCount × maximum hit points. Priority
	/// 1000; from is kept only when the act tile is reachable this turn.
	/// </summary>
	private void DecideSkeletonBottleHeal(ActionBase special, ref int actionPriority, ref FieldTile target, ref FieldTile from)
	{
		ActionTargetingImmunity targeting = ((ActionTargetedHeal)special).targeting as ActionTargetingImmunity;
		int radius = targeting.range;
		ActionTargetingBase checkEnemy = ((ActionTargetedHeal)special).targeting;
		Field field = SingletonBehaviour<BattleScene>.current.field;
		for(int i = 0; i < field.tilesWidth; i++)
		{
			for(int j = 0; j < field.tilesHeight; j++)
			{
				FieldTile tile = field.GetTileAtIndex(i,j);
				if(tile == null || tile.creature == null || tile.creature.GetEffectiveAttributes() == null)
				{
					continue;
				}
				int dist = SingletonBehaviour<BattleScene>.current.GetDistance(_mover.tile.index, tile.index, _mover);
				int maxROHP = tile.creature.startCount*tile.creature.GetEffectiveAttributes().maxHitPoints;
				if(checkEnemy.CheckTarget(tile) == ActionTargetCheckInfo.Action && dist < radius + _mover.creature.attributes.speed && tile.creature.totalHitPoints != maxROHP)
				{
					int dspec = special.GetDistanceToAct(tile, out from);
					if(dspec < 0 || dspec >= _moverActionPoints)
					{
						from = null;
					}
					actionPriority = 1000;
					target = tile;
					return;
				}
			}
		}
	}
	
	/// <summary>
	/// Charge. Every tile t the mover occupies or could stand on is tried with each direction,
	/// walking up to range tiles outward. Each free tile reachable this turn is a start tile from
	/// which the charge runs back through t. The charge's damage is scored, and zeroed when a
	/// living ally stands just behind t. Walking stops at tiles the creature cannot pass.
	/// </summary>
	private void DecideFrogman(FieldTile mainTarget, ActionBase special, ref int actionPriority, ref FieldTile target, ref FieldTile from)
	{
		int range = ((ActionTargetingBarbarian)((ActionTargetedBarbarian)special).targeting).maxRange;
		Field field = SingletonBehaviour<BattleScene>.current.field;
		Fix64 temp_dmg = Fix64.Zero;
		for(int i = 0; i < field.tilesWidth; i++)
		{
			for(int j = 0; j < field.tilesHeight; j++)
			{
				FieldTile t = field.GetTileAtIndex(i,j);
				if(t == null || (t != _mover.tile && !t.IsFreeForCreature(_mover.creature)))
				{
					continue;
				}
				for(int k = 0; k < Utilities.Directions.Length; k++)
				{
					IntVector2 index = t.index;
					for(int r = 0; r < range; r++)
					{
						index += Utilities.Directions[k];
						FieldTile tile = field.GetTileAtIndex(index);
						if (tile == null)
						{
							break;
						}
						if(tile.IsFreeForCreature(_mover.creature))
						{
							int dist = SingletonBehaviour<BattleScene>.current.GetDistance(_mover.tile.index, index, _mover);
							if(dist != int.MaxValue && dist < _moverActionPoints)
							{
								Fix64 dmg = GetDamageFromFrogman(special as ActionTargetedBarbarian, -1*Utilities.Directions[k], t);
								
								FieldTile previousTargetTile = field.GetTileAtIndex(t.index + (-1* Utilities.Directions[k]));
								if(previousTargetTile != null && previousTargetTile.creature != null && IsAlly(previousTargetTile.creature) && !previousTargetTile.creature.isDead)
								{
									dmg = Fix64.Zero;
								}
								
								if(dmg > temp_dmg)
								{
									temp_dmg = dmg;
									target = t;
									from = tile;
									actionPriority = (int)(long)Fix64.Round(temp_dmg);
								}
							}
						}
						if(!_mover.creature.CanPassThroughTile(tile))
						{
							break;
						}
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Sums decaying damage along the charge line beyond tile: the i-th tile's hostile takes
	/// 1/(i+1) of full damage. Example: hostiles on the first and third tile count fully and at one
	/// third.
	/// </summary>
	private Fix64 GetDamageFromFrogman(ActionTargetedBarbarian special, IntVector2 direction, FieldTile tile)
	{
		IntVector2 pos = tile.index;
		Fix64 dmg = Fix64.Zero;
		for(int i = 0; i < special.count; i++)
		{
			pos += direction;
			FieldTile fld = SingletonBehaviour<BattleScene>.current.field.GetTileAtIndex(pos);
			if(fld == null || fld.creature == null || !SingletonBehaviour<BattleScene>.current.IsEnemy(_mover, null, fld.creature, null))
			{
				continue;
			}
			DamageInput damage = special.GetDamageInput(fld);
			damage.damageFactor = Fix64.One / (Fix64)(i+1);
			Fix64 d = CreatureStack.CalculateDamageDataWithEffects(fld.creature, _mover, _mover.count, special, damage).average;
			dmg += d;
		}
		return dmg;
	}
	
	/// <summary>
	/// Same charge search as the frogman, using the barbarian damage line.
	/// </summary>
	private void DecideBarbarian(FieldTile mainTarget, ActionBase special, ref int actionPriority, ref FieldTile target, ref FieldTile from)
	{
		int range = ((ActionTargetingBarbarian)((ActionTargetedBarbarian)special).targeting).maxRange;
		Field field = SingletonBehaviour<BattleScene>.current.field;
		Fix64 temp_dmg = Fix64.Zero;
		for(int i = 0; i < field.tilesWidth; i++)
		{
			for(int j = 0; j < field.tilesHeight; j++)
			{
				FieldTile t = field.GetTileAtIndex(i,j);
				if(t == null || (t != _mover.tile && !t.IsFreeForCreature(_mover.creature)))
				{
					continue;
				}
				for(int k = 0; k < Utilities.Directions.Length; k++)
				{
					IntVector2 index = t.index;
					for(int r = 0; r < range; r++)
					{
						index += Utilities.Directions[k];
						FieldTile tile = field.GetTileAtIndex(index);
						if (tile == null)
						{
							break;
						}
						if(tile.IsFreeForCreature(_mover.creature))
						{
							int dist = SingletonBehaviour<BattleScene>.current.GetDistance(_mover.tile.index, index, _mover);
							if(dist != int.MaxValue && dist < _moverActionPoints)
							{
								Fix64 dmg = GetDamageFromBarbarian(special as ActionTargetedBarbarian, -1*Utilities.Directions[k], t);
								
								FieldTile previousTargetTile = field.GetTileAtIndex(t.index + (-1* Utilities.Directions[k]));
								if(previousTargetTile != null && previousTargetTile.creature != null && IsAlly(previousTargetTile.creature) && !previousTargetTile.creature.isDead)
								{
									dmg = Fix64.Zero;
								}
								
								if(dmg > temp_dmg)
								{
									temp_dmg = dmg;
									target = t;
									from = tile;
									actionPriority = (int)(long)Fix64.Round(temp_dmg);
								}
							}
						}
						if(!_mover.creature.CanPassThroughTile(tile))
						{
							break;
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Same charge search, but the target handed back is the tile just behind t along the charge
	/// rather than t itself.
	/// </summary>
	private void DecideChampion(FieldTile mainTarget, ActionBase special, ref int actionPriority, ref FieldTile target, ref FieldTile from)
	{
		int range = ((ActionTargetingBarbarian)((ActionTargetedChampion)special).targeting).maxRange;
		Field field = SingletonBehaviour<BattleScene>.current.field;
		Fix64 temp_dmg = Fix64.Zero;
		for(int i = 0; i < field.tilesWidth; i++)
		{
			for(int j = 0; j < field.tilesHeight; j++)
			{
				FieldTile t = field.GetTileAtIndex(i,j);
				if(t == null || (t != _mover.tile && !t.IsFreeForCreature(_mover.creature)))
				{
					continue;
				}
				for(int k = 0; k < Utilities.Directions.Length; k++)
				{
					IntVector2 index = t.index;
					for(int r = 0; r < range; r++)
					{
						index += Utilities.Directions[k];
						FieldTile tile = field.GetTileAtIndex(index);
						if (tile == null)
						{
							break;
						}
						if(tile.IsFreeForCreature(_mover.creature))
						{
							int dist = SingletonBehaviour<BattleScene>.current.GetDistance(_mover.tile.index, index, _mover);
							if(dist != int.MaxValue && dist < _moverActionPoints)
							{
								Fix64 dmg = GetDamageFromBarbarian(special as ActionTargetedChampion, -1*Utilities.Directions[k], t);

								FieldTile previousTargetTile = field.GetTileAtIndex(t.index + (-1* Utilities.Directions[k]));
								if(previousTargetTile != null && previousTargetTile.creature != null && IsAlly(previousTargetTile.creature) && !previousTargetTile.creature.isDead) 
								{
									dmg = Fix64.Zero;
								}
								
								if(dmg > temp_dmg)
								{
									temp_dmg = dmg;
									target = previousTargetTile;
									from = tile;
									actionPriority = (int)(long)Fix64.Round(temp_dmg);
								}
							}
						}
						if(!_mover.creature.CanPassThroughTile(tile))
						{
							break;
						}
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Teleport strike. From every free landing tile reachable this turn, each of the six
	/// directions is scored by GetDamageFrommBlackDragon. The best direction's end tile from
	/// GetBlackDragonTarget becomes the target, with priority 1000.
	/// </summary>
	private void DecideBlackDragon(FieldTile mainTarget, ActionBase special, ref int actionPriority, ref FieldTile target, ref FieldTile from)
	{
		int range = ((ActionTargetingDragonBlack)((ActionTeleportDragonBlack)special).targeting).maxRange;
		Field field = SingletonBehaviour<BattleScene>.current.field;
		float temp_dmg = 0f;
		for(int i = 0; i < field.tilesWidth; i++)
		{
			for(int j = 0; j < field.tilesHeight; j++)
			{
				FieldTile t = field.GetTileAtIndex(i,j);
				if(t == null || (t != _mover.tile && !t.IsFreeForCreature(_mover.creature)))
				{
					continue;
				}
				for(int k = 0; k < Utilities.Directions.Length; k++)
				{
					IntVector2 index = t.index;
					for(int r = 0; r < range; r++)
					{
						index += Utilities.Directions[k];
						FieldTile tile = field.GetTileAtIndex(index);
						if (tile == null)
						{
							break;
						}
						if(tile.IsFreeForCreature(_mover.creature))
						{
							int dist = SingletonBehaviour<BattleScene>.current.GetDistance(_mover.tile.index, index, _mover);
							if(dist != int.MaxValue && dist < _moverActionPoints)
							{
								for(int z = 0; z < Utilities.Directions.Length; z++)
                                {
									if(dist != int.MaxValue && dist < _moverActionPoints)
									{
										float dmg = GetDamageFrommBlackDragon(special as ActionTeleportDragonBlack, Utilities.Directions[z], tile);
										if(dmg > temp_dmg)
										{
											temp_dmg = dmg;
											target = GetBlackDragonTarget(Utilities.Directions[z], tile, range);
											from = tile;
											actionPriority = 1000;
                                        }
                                    }
                                }
							}
						}
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Adds the action's maximum damage once per hostile within range − 2 tiles along the
	/// direction. Example: range 5 checks 3 tiles.
	/// </summary>
	private float GetDamageFrommBlackDragon(ActionTeleportDragonBlack special, IntVector2 direction, FieldTile from)
	{
		int range = ((ActionTargetingDragonBlack)special.targeting).maxRange;
		float dmg = 0f;
		IntVector2 pos = from.index;
		for(int i = range-2; i > 0; i--)
		{
			pos += direction;
			FieldTile fld = SingletonBehaviour<BattleScene>.current.field.GetTileAtIndex(pos);
			if(fld == null || fld.creature == null || !SingletonBehaviour<BattleScene>.current.IsEnemy(_mover, null, fld.creature, null))
			{
				continue;
			}
			float d = special.damage.maxValue;
			dmg += d;
		}
		return dmg;
	}
	
	/// <summary>
	/// Wave teleport: picks the reachable landing tile with the most adjacent hostiles, each worth
	/// the action's maximum damage. The target is the landing tile, from is the mover's tile, and
	/// priority is 1000.
	/// </summary>
	private void DecideDragonTeleportWave(FieldTile mainTarget, ActionBase special, ref int actionPriority, ref FieldTile target, ref FieldTile from)
	{
		int range = ((ActionTargetingPlaceCreature)((ActionTeleportWave)special).targeting).range;
		Field field = SingletonBehaviour<BattleScene>.current.field;
		float temp_dmg = 0f;
		for(int i = 0; i < field.tilesWidth; i++)
		{
			for(int j = 0; j < field.tilesHeight; j++)
			{
				FieldTile t = field.GetTileAtIndex(i,j);
				if(t == null || (t != _mover.tile && !t.IsFreeForCreature(_mover.creature)))
				{
					continue;
				}
				
				float dmg = 0f;
				
				for(int k = 0; k < Utilities.Directions.Length; k++)
				{
					IntVector2 index = t.index;
					for(int r = 0; r < range; r++)
					{
						index += Utilities.Directions[k];
						FieldTile tile = field.GetTileAtIndex(index);
						if (tile == null)
						{
							break;
						}
						if(tile.IsFreeForCreature(_mover.creature))
						{
							int dist = SingletonBehaviour<BattleScene>.current.GetDistance(_mover.tile.index, index, _mover);
							for(int z = 0; z < Utilities.Directions.Length; z++)
							{
								dmg = GetDamageFromWaveDragon(special as ActionTeleportWave, Utilities.Directions[z], tile);
								if(dist != int.MaxValue && dist < _moverActionPoints && dmg > temp_dmg)
								{
									temp_dmg = dmg;
									from = _mover.tile;
									target = tile;
									actionPriority = 1000;
                                }
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Counts the action's maximum damage for each of the six neighbours of from that holds a
	/// hostile stack.
	/// </summary>
	private float GetDamageFromWaveDragon(ActionTeleportWave special, IntVector2 direction, FieldTile from)
	{
		float dmg = 0f;
		IntVector2 pos = from.index;
		for(int i = 0; i < 6; i++)
		{
			IntVector2 new_pos = pos + Utilities.Directions[i];
			FieldTile fld = SingletonBehaviour<BattleScene>.current.field.GetTileAtIndex(new_pos);
			if(fld != null && (fld.creature ? IsEnemy(fld.creature) : false))
			{
				float d = special.damage.maxValue;
				dmg += d;
			}
		}
		return dmg;
	}
	
	/// <summary>
	/// Starts range tiles out along direction, stepping back until on the field. It then walks
	/// toward from while tiles are empty and stops at the first occupied tile. Example: with range
	/// 5 and a stack 2 tiles out, the walk inward stops there and returns the tile 3 out.
	/// </summary>
	private FieldTile GetBlackDragonTarget(IntVector2 direction, FieldTile from, int range)
	{
		FieldTile target = null;
		int x = from.tileX + direction.x * range;
		int y = from.tileY + direction.y * range;
		target = SingletonBehaviour<BattleScene>.current.field.GetTileAtIndex(new IntVector2(x, y));
		for(int j = range; target == null && j > 0; j--)
		{
			x -= direction.x;
			y -= direction.y;
			target = SingletonBehaviour<BattleScene>.current.field.GetTileAtIndex(new IntVector2(x, y));
		}
		if(target != null)
		{
			IntVector2 pos = target.index;
			for(int i = 0; i < range; i++)
			{
				pos -= direction;
				FieldTile fld = SingletonBehaviour<BattleScene>.current.field.GetTileAtIndex(pos);
				if(fld != null && fld.creature == null)
				{
					target = fld;
                }
                else
                {
					return target;
                }
			}
		}
		return target;
	}

	private Fix64 GetDamageFromBarbarian(ActionTargetedBarbarian special, IntVector2 direction, FieldTile tile)
	{
		IntVector2 pos = tile.index;
		Fix64 dmg = Fix64.Zero;
		for(int i = 0; i < special.count; i++)
		{
			pos += direction;
			FieldTile fld = SingletonBehaviour<BattleScene>.current.field.GetTileAtIndex(pos);
			if(fld == null || fld.creature == null || !SingletonBehaviour<BattleScene>.current.IsEnemy(_mover, null, fld.creature, null))
			{
				continue;
			}
			DamageInput damage = special.GetDamageInput(fld);
			damage.damageFactor = Fix64.One / (Fix64)(i+1);
			Fix64 d = CreatureStack.CalculateDamageDataWithEffects(fld.creature, _mover, _mover.count, special, damage).average;
			dmg += d;
		}
		return dmg;
	}

	/// <summary>
	/// Speed boost for an archer held in melee. No boost when not engaged, or when a contact-free
	/// adjacent tile is reachable with current points. Otherwise 500 when such a tile needs the
	/// bonus. Failing that, 500 when a contact-free tile two steps away lies exactly newSpeed − 1
	/// away. Example: 1 point and bonus 2 makes an adjacent tile at distance 1 reachable only with
	/// the boost.
	/// </summary>
	private void DecideArcherVagabondBoost(int newSpeed, ref int actionPriority, ref FieldTile target, ref FieldTile from)
	{
		bool eng = false;
		foreach(FieldTile n in _mover.tile)
		{
			if(n == null || n.creature == null || !SingletonBehaviour<BattleScene>.current.IsEnemy(_mover, null, n.creature, null))
			{
				continue;
			}
			eng = true;
		}
		if(!eng)
		{
			target = null;
			return;
		}
		foreach(FieldTile neigbhor2 in _mover.tile)
		{
			if(neigbhor2 == null || !neigbhor2.IsFreeForCreature(_mover.creature))
			{
				continue;
			}

			bool no_eng = false;
			foreach(FieldTile n in neigbhor2)
			{
				if(n == null || n.creature == null || !scene.IsEnemy(_mover, null, n.creature, null))
				{
					continue;
				}
				no_eng = true;
			}
			if(no_eng)
			{
				continue;
			}

			int dist = scene.GetDistance(_mover.tile.index, neigbhor2.index, _mover);
			if(dist != int.MaxValue && dist < _moverActionPoints)
			{
				target = null;
				return;
			}
			if(dist != int.MaxValue && dist  < newSpeed)
			{
				actionPriority = 500;
				target = _mover.tile;
				from = null;
				return;
			}
		}
		for(int k = 0; k < Utilities.Directions.Length; k++)
		{
			for(int s = 0; s < Utilities.Directions.Length; s++)
			{
				IntVector2 index = _mover.tile.index + Utilities.Directions[k] + Utilities.Directions[s];
				FieldTile tile = scene.field.GetTileAtIndex(index);
				if(tile == null || !tile.IsFreeForCreature(_mover.creature))
				{
					continue;
				}

				bool no_eng = false;
				foreach(FieldTile n in tile)
				{
					if(n == null || n.creature == null || !scene.IsEnemy(_mover, null, n.creature, null))
					{
						continue;
					}
					no_eng = true;
				}
				if(no_eng)
				{
					continue;
				}

				int dist = scene.GetDistance(_mover.tile.index, index, _mover);
				if(dist != int.MaxValue && dist == (newSpeed-1))
				{
					actionPriority = 500;
					target = _mover.tile;
					from = null;
					return;
				}
			}
		}
	}
	
	/// <summary>
	/// Speed boost for melee. No boost when any living hostile is already reachable with current
	/// points; 500 when one becomes reachable with the boosted speed. When called with a non-null
	/// target, the main target is checked first in the same way.
	/// </summary>
	private void DecideGoblinBoot(FieldTile mainTarget, int newSpeed, ref int actionPriority, ref FieldTile target, ref FieldTile from)
	{
		int dist;
		ActionBase defAct = _mover.creature.GetDefaultAction();
		if(target)
		{
			dist = defAct.GetDistanceToAct(mainTarget, out from);
			if(dist >= 0 && dist < _moverActionPoints)
			{
				target = null;
				return;
			}
			if(dist >= 0 && dist < newSpeed)
			{
				actionPriority = 500;
				target = _mover.tile;
				from = null;
			}
		}
		foreach(CreatureStack enemy in _enemies)
		{
			if(enemy.isDead)
				continue;
				
			dist = defAct.GetDistanceToAct(enemy.tile, out from);
			if(dist >= 0 && dist < _moverActionPoints)
			{
				target = null;
				return;
			}
		}
		foreach(CreatureStack enemy in _enemies)
		{
			if(enemy.isDead)
				continue;
				
			dist = defAct.GetDistanceToAct(enemy.tile, out from);
			if(dist >= 0 && dist < newSpeed)
			{
				actionPriority = 500;
				target = _mover.tile;
				from = null;
				return;
			}
		}
	}
	
	/// <summary>
	/// Same as the goblin boost, except that two consecutive hits trigger the buff at once.
	/// </summary>
	private void DecideCerberusnBoot(FieldTile mainTarget, int newSpeed, ref int actionPriority, ref FieldTile target, ref FieldTile from)
	{
		int dist;
		if(_mover.consequentDamagesTaken >= 2)
		{
			actionPriority = 500;
			target = _mover.tile;
			from = null;
			return;
		}
		ActionBase defAct = _mover.creature.GetDefaultAction();
		if(target)
		{
			dist = defAct.GetDistanceToAct(mainTarget, out from);
			if(dist >= 0 && dist < _moverActionPoints)
			{
				target = null;
				return;
			}
			if(dist >= 0 && dist < newSpeed)
			{
				actionPriority = 500;
				target = _mover.tile;
				from = null;
			}
		}
		foreach(CreatureStack enemy in _enemies)
		{
			if(enemy.isDead)
				continue;
				
			dist = defAct.GetDistanceToAct(enemy.tile, out from);
			if(dist >= 0 && dist < _moverActionPoints)
			{
				target = null;
				return;
			}
		}
		foreach(CreatureStack enemy in _enemies)
		{
			if(enemy.isDead)
				continue;
				
			dist = defAct.GetDistanceToAct(enemy.tile, out from);
			if(dist >= 0 && dist < newSpeed)
			{
				actionPriority = 500;
				target = _mover.tile;
				from = null;
				return;
			}
		}
	}
	
	/// <summary>
	/// Sets from to the first adjacent free tile without hostile contact. This is done only when
	/// the mover is currently next to a hostile and has action points; otherwise from is null.
	/// </summary>
	private void DecideBearSleep(ref FieldTile from)
	{
		bool no_eng = true;
		foreach(FieldTile n in _mover.tile)
		{
			if(n == null || n.creature == null)
			{
				continue;
			}
			if(SingletonBehaviour<BattleScene>.current.IsEnemy(_mover, null, n.creature, null))
			{
				no_eng = false;
			}
		}
		if(no_eng)
		{
			from = null;
			return;
		}
		
		if(_moverActionPoints > 0)
		{
			foreach(FieldTile neighbor in _mover.tile)
			{
				if(neighbor == null)
				{
					continue;
				}
				
				if(neighbor.IsFreeForCreature(_mover.creature))
				{
					no_eng = true;
					foreach(FieldTile n in neighbor)
					{
						if(n == null || n.creature == null)
						{
							continue;
						}
						if(SingletonBehaviour<BattleScene>.current.IsEnemy(_mover, null, n.creature, null))
						{
							no_eng = false;
							break;
						}
					}
					if(no_eng)
					{
						from = neighbor;
						return;
					}
				}
			}
		}
		from = null;
	}
	
	/// <summary>
	/// Call an ally to act. Each other targetable stack that can move and is not skipping a turn is
	/// valued by the best damage its default action can deal now. It qualifies if there is no
	/// main-target damage, or it beats that damage or exceeds 40 % of it; the highest qualifying
	/// stack gets 500. Example: main 50 and ally 25 gives a ratio of 0.5, which qualifies.
	/// </summary>
	private void DecideJarlCall(FieldTile mainTarget, ActionBase special, ref int actionPriority, ref FieldTile target, ref FieldTile from)
	{
		CreatureStack mainStack = mainTarget ? mainTarget.creature : null;
		Fix64 dmgMainTarget = mainStack ? _defaultAction.GetAverageDamage(mainStack) : Fix64.Zero;
		Fix64 temp_pr = Fix64.Zero;
		foreach(var target_is_beast in special.EnumerateCreatureTargets())
		{
			if(target_is_beast.stack == _mover || !special.CanTarget(target_is_beast.stack.tile))
			{
				continue;
			}
			if(target_is_beast.stack.GetEffectiveAttributes().effectiveSpeed == 0 ||
				target_is_beast.stack.GetEffectiveAttributes().custom.Bool("skipTurn"))
			{
				continue;
			}
			CreatureAction act = target_is_beast.stack.creature.defaultAction;
			act.UpdateState();
			Fix64 dmg = Fix64.Zero;
			foreach(var at in act.EnumerateCreatureTargets())
			{
				Fix64 dmg2 = act.GetAverageDamage(at.stack);
				if(dmg2 > dmg)
				{
					dmg = dmg2;
				}
			}

			if(dmgMainTarget == Fix64.Zero || ((dmg > dmgMainTarget || dmg/dmgMainTarget > ((Fix64)2/(Fix64)5))))
			{
				if(dmg > temp_pr)
				{
					actionPriority = 500;
					target = target_is_beast.stack.tile;
					from = null;
					temp_pr = dmg;
				}
			}
		}
	}

	/// <summary>
	/// Summon placement. Each allowed tile is scored by summing, over hostiles, 2 for a shooter or
	/// 1 otherwise, divided by 1 + distance/speed with integer division. Example: distance 7 and
	/// speed 3 gives 1/3, or 2/3 for a shooter. The highest tile gets 500.
	/// </summary>
	private void DecideOrcShamanSummon(ActionBase special, ref int actionPriority, ref FieldTile target, ref FieldTile from)
	{
		ActionTargetedSpawn spawnAct = (ActionTargetedSpawn)special;
		ActionTargetingPlaceCreature targeting = (ActionTargetingPlaceCreature)spawnAct.targeting;
		List<FieldTile> areaTargets = new List<FieldTile>();
		targeting.FillTargets(areaTargets);
		float mx = 0f;
		for(int n = 0; n < areaTargets.Count; n++)
		{
			float sm = 0f;
			for(int k = 0; k < _enemies.Count; k++)
			{
				CreatureStack enemy = _enemies[k];
				int distToSpawn = scene.GetDistance(areaTargets[n].index, enemy.tile.index, spawnAct.creature.stack);
				if (distToSpawn == int.MaxValue) continue;
				sm += (enemy.creature.isShooter ? 2f : 1f) / (1 + distToSpawn / spawnAct.creature.attributes.speed);
			}
			if(sm > 0f && sm > mx)
			{
				mx = sm;
				actionPriority = 500;
				target = areaTargets[n];
				from = null;
			}
		}
	}

	/// <summary>
	/// Picks uniformly among all tiles the targeting accepts, with priority 500.
	/// </summary>
	private void DecideSkeletonHardRaise(ActionBase special, ref int actionPriority, ref FieldTile target, ref FieldTile from)
	{
		var actionSpawn = special as TargetedCreatureAction;
		var targeting = actionSpawn.targeting;
		var field = scene.field;
		for(int i = 0; i < field.tilesWidth; i++)
		{
			for(int j = 0; j < field.tilesHeight; j++)
			{
				FieldTile tile = field.GetTileAtIndex(i, j);
				if(!tile || targeting.CheckTarget(tile) != ActionTargetCheckInfo.Action)
				{
					continue;
				}
				_utilityList.Add(tile);
			}
		}
		if(_utilityList.Count > 0)
		{
			target = _utilityList[random.Range(0, _utilityList.Count)];
			actionPriority = 500;
			from = null;
			_utilityList.Clear();
		}
	}

	/// <summary>
	/// Same uniform choice among accepted tiles as the raise helper.
	/// </summary>
	private void DecideOutlawAbility(ActionBase special, ref int actionPriority, ref FieldTile target, ref FieldTile from)
	{
		var actionSpawn = special as TargetedCreatureAction;
		var targeting = actionSpawn.targeting;
		var field = scene.field;
		for(int i = 0; i < field.tilesWidth; i++)
		{
			for(int j = 0; j < field.tilesHeight; j++)
			{
				FieldTile tile = field.GetTileAtIndex(i, j);
				if(!tile || targeting.CheckTarget(tile) != ActionTargetCheckInfo.Action)
				{
					continue;
				}
				_utilityList.Add(tile);
			}
		}
		if(_utilityList.Count > 0)
		{
			target = _utilityList[random.Range(0, _utilityList.Count)];
			actionPriority = 500;
			from = null;
			_utilityList.Clear();
		}
	}

	/// <summary>
	/// Uniform choice among tiles where marking the special yields an action check.
	/// </summary>
	private void DecideButcherAbility(ActionBase special, ref int actionPriority, ref FieldTile target, ref FieldTile from)
	{
		var field = scene.field;
		for(int i = 0; i < field.tilesWidth; i++)
		{
			for(int j = 0; j < field.tilesHeight; j++)
			{
				FieldTile tile = field.GetTileAtIndex(i, j);
				if(!tile || special.MarkTarget(tile, false) != ActionTargetCheckInfo.Action)
				{
					continue;
				}
				_utilityList.Add(tile);
			}
		}
		if(_utilityList.Count > 0)
		{
			target = _utilityList[random.Range(0, _utilityList.Count)];
			actionPriority = 500;
			from = null;
			_utilityList.Clear();
		}
	}

	/// <summary>
	/// Self-targeted 500 as soon as any hostile that is not silenced has a special that will be
	/// available on its turn.
	/// </summary>
	private void DecideSeaDevilBossSilence(ActionBase special, ref int actionPriority, ref FieldTile target, ref FieldTile from)
	{
		foreach(var stack in _enemies)
		{
			if(stack.GetEffectiveAttributes().custom.Bool("silence"))
			{
				continue;
			}
			var creature = stack.creature;
			if(creature.specialActions != null && creature.specialActions.Length > 0)
			{
				for(int i = 0; i < creature.specialActions.Length; i++)
				{
					if(creature.specialActions[i])
					{
						creature.specialActions[i].UpdateState();
						if(creature.specialActions[i].WillBeAvailableOnCreatureTurn())
						{
							target = _mover.tile;
							actionPriority = 500;
							from = null;
							return;
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Uniform choice among targetable stacks that are not silenced and have a special ready for
	/// their turn.
	/// </summary>
	private void DecideSeaDevilSilence(ActionBase special, ref int actionPriority, ref FieldTile target, ref FieldTile from)
	{
		var targeting = (special as TargetedCreatureAction).targeting;
		foreach(var target_stack in targeting.EnumerateCreatureTargets())
		{
			var stack = target_stack.stack;
			if(stack.GetEffectiveAttributes().custom.Bool("silence"))
			{
				continue;
			}
			bool may_do = false;
			var creature = stack.creature;
			if(creature.specialActions != null && creature.specialActions.Length > 0)
			{
				for(int i = 0; i < creature.specialActions.Length; i++)
				{
					if(creature.specialActions[i])
					{
						creature.specialActions[i].UpdateState();
						if(creature.specialActions[i].WillBeAvailableOnCreatureTurn())
						{
							may_do = true;
							break;
						}
					}
				}
			}
			if(!may_do)
			{
				continue;
			}
			_utilityList.Add(target_stack.stack.tile);
		}
		if(_utilityList.Count > 0)
		{
			target = _utilityList[random.Range(0, _utilityList.Count)];
			actionPriority = 500;
			from = null;
			_utilityList.Clear();
		}
	}

	/// <summary>
	/// Uniform choice among targets not yet carrying the sleep effect and accepted by MarkTarget.
	/// </summary>
	private void DecideDriadSleep(ActionBuff special, ref int actionPriority, ref FieldTile target, ref FieldTile from)
	{
		foreach(var t in special.EnumerateCreatureTargets())
		{
			bool can = true;
			if(t.stack.effects != null)
			{
				for(int i = 0; i < t.stack.effects.Count; i++)
				{
					if(t.stack.effects[i].id == "DriadSleep")
					{
						can = false;
						break;
					}
				}
			}
			if(special.MarkTarget(t.stack.tile, false) == ActionTargetCheckInfo.None)
				can = false;
			if(!can)
				continue;
			_utilityList.Add(t.stack.tile);
		}
		if(_utilityList.Count > 0)
		{
			target = _utilityList[random.Range(0, _utilityList.Count)];
			actionPriority = 500;
			from = null;
			_utilityList.Clear();
		}
	}

	/// <summary>
	/// Targets only stacks without the shot's effect whose default or special action is ranged and
	/// available on their turn. The highest priority value wins, with priority 1000 × k.
	/// </summary>
	private void DecideShipboyShot(ActionBase special, ref int actionPriority, ref FieldTile target, ref FieldTile from)
	{
		Fix64 tempPr = -Fix64.One;
		foreach(var t in special.EnumerateCreatureTargets())
		{
			bool can = true;
			if(t.stack.effects != null)
			{
				for(int i = 0; i < t.stack.effects.Count; i++)
				{
					if(t.stack.effects[i].id == "ShipboyShot")
					{
						can = false;
						break;
					}
				}
			}
			if(!can)
				continue;
			can = false;

			var creature = t.stack.creature;
			if(creature.defaultAction)
			{
				creature.defaultAction.UpdateState();
				if(creature.defaultAction.WillBeAvailableOnCreatureTurn() && (creature.defaultAction as ActionRanged != null))
				{
					can = true;
				}
			}
			if(!can && creature.specialActions != null && creature.specialActions.Length > 0)
			{
				for(int i = 0; i < creature.specialActions.Length; i++)
				{
					if(creature.specialActions[i])
					{
						creature.specialActions[i].UpdateState();
						if(creature.specialActions[i].WillBeAvailableOnCreatureTurn() && (creature.specialActions[i] as ActionRanged != null))
						{
							can = true;
							break;
						}
					}
				}
			}
			if(!can)
			{
				continue;
			}

			var pr = CalculateTargetPriority(special, t.stack, null);
			if(pr.value > tempPr)
			{
				tempPr = pr.value;
				actionPriority = (int)(long)Fix64.Floor((Fix64)1000 * pr.k);
				target = t.stack.tile;
				from = t.distanceToAct > 0 ? t.positionToAct : null;
			}
		}
	}

	/// <summary>
	/// Spawns a stone that damages its neighbours. Placement tiles are found by a breadth-first
	/// walk from the mover strictly inside range, where -1 means unlimited, and must be free for
	/// the spawned stack. Each tile is scored by the wave's damage to adjacent stacks, added for
	/// hostiles and subtracted for others. Only scores above the current priority win. Example:
	/// hostile 40 and ally 15 gives 25.
	/// </summary>
	private void DecideSpawnCyclopsStone(FieldTile mainTarget, ActionBase special, ref int actionPriority, ref FieldTile target, ref FieldTile from)
	{
		ActionTargetedSpawn spawnAct = special as ActionTargetedSpawn;
		if(spawnAct == null)
		{
			actionPriority = 0;
			target = null;
			from = null;
			return;
		}
		
		ActionTargetingPlaceCreature targeting = spawnAct.targeting as ActionTargetingPlaceCreature;
		if(targeting == null)
		{
			actionPriority = 0;
			target = null;
			from = null;
			return;
		}
		
		Creature creature = spawnAct.creature;
		
		ActionWave waveAction = creature.GetComponentInChildren<ActionWave>();
		if(!waveAction)
        {
			actionPriority = 0;
			target = null;
			from = null;
			return;
        }
		
		int range = targeting.range == -1 ? int.MaxValue : targeting.range;
		
		List<FieldTile> areaTargets = new List<FieldTile>();

		Field field = scene.field;
		
		UtilityMap map = scene.AcquireUtilityMap();
		
		IntVector2 it = _mover.tile.index;
		map.map[it.x, it.y].value = 0;
		map.map[it.x, it.y].marked = true;
		map.queue.Enqueue(it);
		
		while(map.queue.Count > 0)
		{
			it = map.queue.Dequeue();
			
			int waveLength = map.map[it.x, it.y].value + 1;
			
			for(int j = 0; j < 6; j++)
			{
				IntVector2 n = it + Utilities.Directions[j];
				FieldTile t = field.GetTileAtIndex(n);
				if(t == null || map.map[n.x, n.y].marked)
				{
					continue;
				}

				map.map[n.x, n.y].marked = true;
				map.map[n.x, n.y].value = waveLength;
				// Tiles are marked at waveLength but only enqueued and collected while waveLength
				// < range, so the ring exactly at range is excluded.
				if(waveLength < range)
				{
					map.queue.Enqueue(n);
					if(t.IsFreeFor(creature.stack)) areaTargets.Add(t);
				}
			}
		}
        for (int y = 0; y < areaTargets.Count; y++)
        {
			FieldTile targetTile = areaTargets[y];
			Fix64 temp_pr = Fix64.Zero;
			foreach(FieldTile t in targetTile)
			{
				if(t == null || !t.creature)
				{
					continue;
				}
				
				DamageInput damage = waveAction.GetDamageInput(t.creature.tile);
				Fix64 dmg = CreatureStack.CalculateDamageDataWithEffects(t.creature, creature.stack, spawnAct.spawnCount, special, damage).average;
				temp_pr += SingletonBehaviour<BattleScene>.current.IsEnemy(_mover, null, t.creature, null) ? dmg : -dmg;
			}
			int pr = (int)(long)Fix64.Round(temp_pr);
			if(pr > actionPriority)
			{
				actionPriority = pr;
				target = targetTile;
				from = null;
			}
        }
	}

	/// <summary>
	/// Trap placement: tiles within the proximity range, inclusive, that are free for the trap.
	/// They are compared by curr, the distance computed in the inner loop; the first tile or a
	/// smaller curr wins, with priority 500.
	/// </summary>
	private void DecideSpawnArtificerTrap(FieldTile mainTarget, ActionBase special, ref int actionPriority, ref FieldTile target, ref FieldTile from)
	{
		ActionTargetedSpawnTrap spawnAct = special as ActionTargetedSpawnTrap;
		if(spawnAct == null)
		{
			actionPriority = 0;
			target = null;
			from = null;
			return;
		}
		
		var targeting = spawnAct.targeting as ActionTargetingProximityCurrent;
		if(targeting == null)
		{
			actionPriority = 0;
			target = null;
			from = null;
			return;
		}
		
		Trap trap = spawnAct.trapPrototype;

		int range = targeting.proximity == -1 ? int.MaxValue : targeting.proximity;

		List<FieldTile> areaTargets = new List<FieldTile>();

		Field field = scene.field;

		UtilityMap map = scene.AcquireUtilityMap();
		
		IntVector2 it = _mover.tile.index;
		map.map[it.x, it.y].value = 0;
		map.map[it.x, it.y].marked = true;
		map.queue.Enqueue(it);
		
		while(map.queue.Count > 0)
		{
			it = map.queue.Dequeue();
			
			int waveLength = map.map[it.x, it.y].value + 1;
			
			for(int j = 0; j < 6; j++)
			{
				IntVector2 n = it + Utilities.Directions[j];
				FieldTile t = field.GetTileAtIndex(n);
				if(t == null || map.map[n.x, n.y].marked)
				{
					continue;
				}

				map.map[n.x, n.y].marked = true;
				map.map[n.x, n.y].value = waveLength;
				if(waveLength <= range)
				{
					map.queue.Enqueue(n);
					
					if(t.IsFreeFor(trap)) areaTargets.Add(t);
				}
			}
		}
		int dist_max = 0;
		int curr = 0;
		for(int y = 0; y < areaTargets.Count; y++)
		{
			FieldTile targetTile = areaTargets[y];
			for(int k = 0; k < _enemies.Count; k++)
			{
				curr = SingletonBehaviour<BattleScene>.current.GetDistance(areaTargets[y].tileX, areaTargets[y].tileY, _enemies[k].tile.tileX, _enemies[k].tile.tileY, null);
			}
			if(dist_max == 0 || dist_max > curr)
			{
				dist_max = curr;
				actionPriority = 500;
				target = targetTile;
				from = null;
			}
		}
	}
	
	/// <summary>
	/// Same placement comparison as the trap, using the spawned stone's stack for the free-tile
	/// check and the place-creature range.
	/// </summary>
	private void DecideSpawnDiggerStone(FieldTile mainTarget, ActionBase special, ref int actionPriority, ref FieldTile target, ref FieldTile from)
	{
		ActionTargetedSpawn spawnAct = special as ActionTargetedSpawn;
		if(spawnAct == null)
		{
			actionPriority = 0;
			target = null;
			from = null;
			return;
		}
		
		ActionTargetingPlaceCreature targeting = spawnAct.targeting as ActionTargetingPlaceCreature;
		if(targeting == null)
		{
			actionPriority = 0;
			target = null;
			from = null;
			return;
		}
		
		Creature creature = spawnAct.creature;

		int range = targeting.range == -1 ? int.MaxValue : targeting.range;
		
		List<FieldTile> areaTargets = new List<FieldTile>();

		Field field = scene.field;
		
		UtilityMap map = scene.AcquireUtilityMap();
		
		IntVector2 it = _mover.tile.index;
		map.map[it.x, it.y].value = 0;
		map.map[it.x, it.y].marked = true;
		map.queue.Enqueue(it);
		
		while(map.queue.Count > 0)
		{
			it = map.queue.Dequeue();
			
			int waveLength = map.map[it.x, it.y].value + 1;
			
			for(int j = 0; j < 6; j++)
			{
				IntVector2 n = it + Utilities.Directions[j];
				FieldTile t = field.GetTileAtIndex(n);
				if(t == null || map.map[n.x, n.y].marked)
				{
					continue;
				}

				map.map[n.x, n.y].marked = true;
				map.map[n.x, n.y].value = waveLength;
				if(waveLength <= range)
				{
					map.queue.Enqueue(n);
					
					if(t.IsFreeFor(creature.stack)) areaTargets.Add(t);
				}
			}
		}
		int dist_max = 0;
		int curr = 0;
		for(int y = 0; y < areaTargets.Count; y++)
		{
			FieldTile targetTile = areaTargets[y];
			for(int k = 0; k < _enemies.Count; k++)
			{
				curr = SingletonBehaviour<BattleScene>.current.GetDistance(areaTargets[y].tileX, areaTargets[y].tileY, _enemies[k].tile.tileX, _enemies[k].tile.tileY, null);
			}
			if(dist_max == 0 || dist_max > curr)
			{
				
				dist_max = curr;
				actionPriority = 500;
				target = targetTile;
				from = null;
			}
		}
	}
	
	/// <summary>
	/// Vampiric heal is considered only when total hit points are at most 80 % of startCount ×
	/// maximum. Example: 10 × 20 = 200 at start with 170 left gives 160 &lt; 170, so it is skipped.
	/// The hostile promising the most damage × vampiric factor wins.
	/// </summary>
	private void DecideWandererVampiric(FieldTile mainTarget, ActionBase special, ref int actionPriority, ref FieldTile target, ref FieldTile from)
	{
		ActionRangedVampiricHeal buffAct = special as ActionRangedVampiricHeal;
		if(buffAct == null)
		{
			actionPriority = 0;
			target = null;
			from = null;
			return;
		}
		
		int curHeal = _mover.startCount*_mover.GetEffectiveAttributes().maxHitPoints;
		int curHP = _mover.totalHitPoints;
		if(curHeal * 0.8 < curHP)
		{
			return;
		}

		Fix64 pr = Fix64.Zero;
		Field field = SingletonBehaviour<BattleScene>.current.field;
		for(int i = 0; i < field.tilesWidth; i++)
		{
			for(int j = 0; j < field.tilesHeight; j++)
			{
				FieldTile tile = field.GetTileAtIndex(i,j);
				if(tile == null || tile.creature == null || !SingletonBehaviour<BattleScene>.current.IsEnemy(_mover, null, tile.creature, null))
				{
					continue;
				}
				DamageInput damage = buffAct.GetDamageInput(tile.creature.tile);
				Fix64 dmg = CreatureStack.CalculateDamageDataWithEffects(tile.creature, _mover, _mover.count, buffAct, damage).average;
				if(dmg * buffAct.factorVampiric.ToFix64() > pr)
				{
					pr = dmg * buffAct.factorVampiric.ToFix64();
					actionPriority = 500;
					target = tile;
					from = null;
				}
			}
		}
	}
	
	/// <summary>
	/// No teleport when any hostile is within base speed. Otherwise mn starts as the nearest
	/// hostile's distance, and a teleport point wins only if it lies closer to some hostile than
	/// that. Priority is 1000.
	/// </summary>
	private void DecideInfernalSpot(FieldTile mainTarget, ActionBase special, ref int actionPriority, ref FieldTile target, ref FieldTile from)
	{
		ActionTeleport teleportAct = ((ActionTeleport)special);
		ActionTargetingInfernalPoints targeting = ((ActionTargetingInfernalPoints)teleportAct.targeting);
		int mn = int.MaxValue;
		Field field = SingletonBehaviour<BattleScene>.current.field;
		for(int i = 0; i < field.tilesWidth; i++)
		{
			for(int j = 0; j < field.tilesHeight; j++)
			{
				FieldTile tile = field.GetTileAtIndex(i,j);
				if(tile == null || tile.creature == null || !SingletonBehaviour<BattleScene>.current.IsEnemy(_mover, null, tile.creature, null))
				{
					continue;
				}
				if(SingletonBehaviour<BattleScene>.current.GetDistance(_mover.tile.index, tile.index, _mover) < mn)
				{
					mn = SingletonBehaviour<BattleScene>.current.GetDistance(_mover.tile.index, tile.index, _mover);
					if(mn <= _mover.creature.attributes.speed)
					{
						return;
					}
				}
			}
		}
		for(int z = 0; z < targeting.currentTargets.Count; z++)
		{
			FieldTile currFieldTile = targeting.currentTargets[z];
			for(int i = 0; i < field.tilesWidth; i++)
			{
				for(int j = 0; j < field.tilesHeight; j++)
				{
					FieldTile tile = field.GetTileAtIndex(i,j);
					if(tile == null || tile.creature == null || !SingletonBehaviour<BattleScene>.current.IsEnemy(_mover, null, tile.creature, null))
					{
						continue;
					}
					if(SingletonBehaviour<BattleScene>.current.GetDistance(_mover.tile.index, tile.index, _mover) <= _mover.creature.attributes.speed)
					{
						return;
					}
					int d = SingletonBehaviour<BattleScene>.current.GetDistance(currFieldTile.index, tile.index, _mover);
					if(d < mn)
					{
						mn = d;
						actionPriority = 1000;
						target = currFieldTile;
						from = null;
					}
				}
			}
		}
	}

	/// <summary>
	/// Teleport toward the main target using two breadth-first walks on one map. Flag bit 1 marks
	/// tiles within walking reach of the target, up to the action points. If the mover cannot
	/// already walk there, bit 2 spreads from the mover within teleport range. The accepted bit-1
	/// tile closest to the target wins with priority 1000.
	/// </summary>
	private void DecideTeleport(FieldTile mainTarget, ActionBase special, ref int actionPriority, ref FieldTile target, ref FieldTile from)
	{
		if (!mainTarget || _moverActionPoints <= 0)
		{
			return;
		}
		Field field = scene.field;
		UtilityMap distanceMap = scene.AcquireUtilityMap();
		
		IntVector2 it = mainTarget.index;
		distanceMap.map[it.x, it.y].value = 0;
		distanceMap.map[it.x, it.y].flags = 1;
		if(_moverActionPoints > 0)
		{
			distanceMap.queue.Enqueue(it);
		}
		while(distanceMap.queue.Count > 0)
		{
			it = distanceMap.queue.Dequeue();
			
			int waveLength = distanceMap.map[it.x, it.y].value + 1;
			
			for(int j = 0; j < 6; j++)
			{
				IntVector2 n = it + Utilities.Directions[j];
				FieldTile t = field.GetTileAtIndex(n);
				if(t == null || distanceMap.map[n.x, n.y].flags == 1 || !t.IsFreeFor(_mover))
				{
					continue;
				}
				distanceMap.map[n.x, n.y].flags = 1;
				distanceMap.map[n.x, n.y].value = waveLength;
				// Example: with 3 points, tiles at distances 1, 2 and 3 from the target are
				// marked, but only those at 1 and 2 are expanded.
				if(_moverActionPoints > waveLength)
				{
					distanceMap.queue.Enqueue(n);
				}
			}
		}
		
		it = _mover.tile.index;
		if(distanceMap.map[it.x, it.y].flags == 0)
		{
			var spec = special as ActionTeleport;
			var targeting = spec.targeting as ActionTargetingPlaceCreature;
			int range = targeting.range;
			if(range < 0)
			{
				range = int.MaxValue;
			}
			distanceMap.map[it.x, it.y].value = 0;
			distanceMap.map[it.x, it.y].flags |= 2;
			if(range > 0)
			{
				distanceMap.queue.Enqueue(it);
			}
			int at_min = int.MaxValue;
			while(distanceMap.queue.Count > 0)
			{
				it = distanceMap.queue.Dequeue();

				int waveLength = distanceMap.map[it.x, it.y].value + 1;

				for(int j = 0; j < 6; j++)
				{
					IntVector2 n = it + Utilities.Directions[j];
					FieldTile t = field.GetTileAtIndex(n);
					if(t == null || (distanceMap.map[n.x, n.y].flags & 2) != 0)
					{
						continue;
					}
					// The value read here is still the distance to the target from the first walk,
					// because the second walk overwrites it only on the next lines.
					if((distanceMap.map[n.x, n.y].flags & 1) != 0 && spec.CanTarget(t) && distanceMap.map[n.x, n.y].value < at_min)
                    {
						actionPriority = 1000;
						target = t;
						from = null;
						at_min = distanceMap.map[n.x, n.y].value;
                    }
					distanceMap.map[n.x, n.y].flags |= 2;
					distanceMap.map[n.x, n.y].value = waveLength;
					if(range > waveLength)
					{
						distanceMap.queue.Enqueue(n);
					}
				}
			}
		}
		scene.ReleaseUtilityMap(distanceMap);
	}
	
	/// <summary>
	/// Same two-walk teleport search as DecideTeleport, reading the range from move-style
	/// targeting.
	/// </summary>
	private void DecideTeleportDragon(FieldTile mainTarget, ActionBase special, ref int actionPriority, ref FieldTile target, ref FieldTile from)
	{
		if (!mainTarget || _moverActionPoints <= 0)
		{
			return;
		}
		Field field = scene.field;
		UtilityMap distanceMap = scene.AcquireUtilityMap();
		
		IntVector2 it = mainTarget.index;
		distanceMap.map[it.x, it.y].value = 0;
		distanceMap.map[it.x, it.y].flags = 1;
		if(_moverActionPoints > 0)
		{
			distanceMap.queue.Enqueue(it);
		}
		while(distanceMap.queue.Count > 0)
		{
			it = distanceMap.queue.Dequeue();
			
			int waveLength = distanceMap.map[it.x, it.y].value + 1;
			
			for(int j = 0; j < 6; j++)
			{
				IntVector2 n = it + Utilities.Directions[j];
				FieldTile t = field.GetTileAtIndex(n);
				if(t == null || distanceMap.map[n.x, n.y].flags == 1 || !t.IsFreeFor(_mover))
				{
					continue;
				}
				distanceMap.map[n.x, n.y].flags = 1;
				distanceMap.map[n.x, n.y].value = waveLength;
				if(_moverActionPoints > waveLength)
				{
					distanceMap.queue.Enqueue(n);
				}
			}
		}
		
		it = _mover.tile.index;
		if(distanceMap.map[it.x, it.y].flags == 0)
		{
			var spec = special as ActionTeleport;
			var targeting = spec.targeting as ActionTargetingMove;
			int range = targeting.range;
			if(range < 0)
			{
				range = int.MaxValue;
			}
			distanceMap.map[it.x, it.y].value = 0;
			distanceMap.map[it.x, it.y].flags |= 2;
			if(range > 0)
			{
				distanceMap.queue.Enqueue(it);
			}
			int at_min = int.MaxValue;
			while(distanceMap.queue.Count > 0)
			{
				it = distanceMap.queue.Dequeue();

				int waveLength = distanceMap.map[it.x, it.y].value + 1;

				for(int j = 0; j < 6; j++)
				{
					IntVector2 n = it + Utilities.Directions[j];
					FieldTile t = field.GetTileAtIndex(n);
					if(t == null || (distanceMap.map[n.x, n.y].flags & 2) != 0)
					{
						continue;
					}
					if((distanceMap.map[n.x, n.y].flags & 1) != 0 && spec.CanTarget(t) && distanceMap.map[n.x, n.y].value < at_min)
                    {
						actionPriority = 1000;
						target = t;
						from = null;
						at_min = distanceMap.map[n.x, n.y].value;
                    }
					distanceMap.map[n.x, n.y].flags |= 2;
					distanceMap.map[n.x, n.y].value = waveLength;
					if(range > waveLength)
					{
						distanceMap.queue.Enqueue(n);
					}
				}
			}
		}
		scene.ReleaseUtilityMap(distanceMap);
	}
	
	/// <summary>
	/// Jump escape for a ranged stack: searches escape tiles with jump range plus action points as
	/// reach. The GetDistance overload limited by maxJumpRange writes a landing tile into tx, ty.
	/// When the distance is below the action points, walking suffices and no jump is proposed;
	/// otherwise the ordinary escape is suppressed and the jump gets 1000.
	/// </summary>
	private void DecidePirateGirlJump(FieldTile mainTarget, ActionBase special, ref int actionPriority, ref FieldTile target, ref FieldTile from, ref FieldTile memorize, ref string debugString)
	{
		if(!mainTarget || _moverActionPoints <= 0)
		{
			return;
		}
		
		int maxJumpRange = ((ActionTargetingMove)((ActionTeleport)special).targeting).range;
		FieldTile rangedTarget = DecideRangedEscape(mainTarget, (ActionRanged)_defaultAction, maxJumpRange + _moverActionPoints, null, out debugString);

		if (!rangedTarget)
		{
			return;
		}
		
		if(debugAI)
		{
			PPDebug.AppendLabel("jump", rangedTarget.transform);
		}

		int tx = rangedTarget.tileX;
		int ty = rangedTarget.tileY;
		IntVector2 index = _mover.tile.index;
		int dist = scene.GetDistance(index.x, index.y, tx, ty, maxJumpRange, out tx, out ty, _mover);
		
		if(dist < _moverActionPoints)
		{
			return;
		}
		
		_decideEscape = false;
		
		actionPriority = 1000;
		target = scene.field.GetTileAtIndex(tx, ty);
		from = null;
		memorize = mainTarget;
	}

	/// <summary>
	/// Dispel. Each positive cast effect on a hostile adds a 500-weight entry, and each negative
	/// cast effect on a non-hostile adds 1000, so stacks with several effects appear several times.
	/// One entry is drawn by weight and given priority 500.
	/// </summary>
	private void DecideFairyTarget(FieldTile mainTarget, ActionBuff specialBuff, ref int actionPriority, ref FieldTile target, ref FieldTile from)
	{
		_possibleTargets.Clear();
		Field field = SingletonBehaviour<BattleScene>.current.field;
		
		actionPriority = 0;
		target = null;
		
		foreach(CreatureStack enemy in _enemies)
		{
			if(enemy.hasEffects)
			{
				for(int i = 0; i < enemy.effects.Count; i++)
				{
					if(enemy.effects[i].type == CreatureStackEffectType.Casted && enemy.effects[i].GetIndication() == CreatureStackEffectIndication.Positive)
					{
						_possibleTargets.Add(new PossibleTarget {target = enemy.tile, priority = 500});
					}
				}
			}
		}
		for(int i = 0; i < field.tilesWidth; i++)
		{
			for(int j = 0; j < field.tilesHeight; j++)
			{
				FieldTile tile = field.GetTileAtIndex(i,j);
				if(tile == null || tile.creature == null || tile.creature.GetEffectiveAttributes() == null || SingletonBehaviour<BattleScene>.current.IsEnemy(_mover, null, tile.creature, null))
				{
					continue;
				}
				if(tile.creature.hasEffects)
				{
					for(int c = 0; c < tile.creature.effects.Count; c++)
					{
						if(tile.creature.effects[c].type == CreatureStackEffectType.Casted && tile.creature.effects[c].GetIndication() == CreatureStackEffectIndication.Negative)
						{
							_possibleTargets.Add(new PossibleTarget {target = tile.creature.tile, priority = 1000});
						}
					}
				}
			}
		}
		if(target == null && _possibleTargets.Count > 0)
		{
			target = GetRandomTarget();
			actionPriority = 500;
		}
	}

	/// <summary>
	/// Teleport escape for a ranged stack, using teleport range plus action points and the teleport
	/// distance marking. The ordinary escape is suppressed and the move gets 1000 when the best
	/// tile differs from the current one.
	/// </summary>
	private void DecideTeleportRanged(FieldTile mainTarget, ActionBase special, ref int actionPriority, ref FieldTile target, ref FieldTile from, ref FieldTile memorize, ref string debugString)
	{
		if(!mainTarget || _moverActionPoints <= 0)
		{
			return;
		}

		var targeting = (special as ActionTeleport).targeting as ActionTargetingPlaceCreature;
		FieldTile rangedTarget = DecideRangedEscape(mainTarget, (ActionRanged)_defaultAction, targeting.range + _moverActionPoints, markDistanceForTeleportator, out debugString);
		
		if(!rangedTarget || rangedTarget.index == _mover.tile.index)
		{
			return;
		}
		
		if(debugAI)
		{
			PPDebug.AppendLabel("teleport", rangedTarget.transform);
		}

		int tx = rangedTarget.tileX;
		int ty = rangedTarget.tileY;
		
		_decideEscape = false;
		actionPriority = 1000;
		target = scene.field.GetTileAtIndex(tx, ty);
		from = null;
		memorize = mainTarget;
	}
	
	/// <summary>
	/// Marks hop distances from the start tile over every tile. Impassable tiles are refused only
	/// on the first ring (tileValue below 2), so tiles farther out are reached even behind
	/// obstacles.
	/// </summary>
	private void markDistanceForTeleportator(ref UtilityMap utilityMap, int x0, int y0, CreatureStack stack)
    {
		UtilityTile[,] mp = utilityMap.map;
		int ln = 2;

		for (int i = 0; i < scene.mapWidth; ++i)
        {
			for (int j = 0; j < scene.mapHeight; ++j)
			{
				mp[i, j].marked = false;
				mp[i, j].value = -1;
			}
        }
		mp[x0, y0].marked = true;
		mp[x0, y0].value = 0;
		utilityMap.queue.Clear();
		utilityMap.queue.Enqueue(new IntVector2(x0, y0));

		while (utilityMap.queue.Count > 0)
		{
			IntVector2 tile = utilityMap.queue.Dequeue();
			int tileValue = mp[tile.x, tile.y].value + 1;

			foreach (IntVector2 dir in Utilities.Directions)
			{
				IntVector2 neighborIndex = tile + dir;
				FieldTile neighbor = scene.field.GetTileAtIndex(neighborIndex);
				if(neighbor == null || mp[neighborIndex.x, neighborIndex.y].marked || (stack && !stack.creature.CanPassThroughTile(neighbor) && ln > tileValue))
				{
					continue;
				}
				mp[neighborIndex.x, neighborIndex.y].marked = true;
				mp[neighborIndex.x, neighborIndex.y].value = tileValue;
				utilityMap.queue.Enqueue(neighborIndex);
			}
		}
	}

	/// <summary>
	/// Counts alive army stacks whose class is listed in the buff's target types, stopping as soon
	/// as the required minimum is reached.
	/// </summary>
	private int FindMassBuffTargetsRandom(ActionBuffRandom buff, int minUnitsRequired)
    {
		int receiverCount = 0;
		for(int i = 0; i < _mover.player.aliveArmy.Count; i++)
		{
			CreatureStack nei_stack = _mover.player.aliveArmy[i];
			for(int j = 0; j < buff.targetTypes.Length; j++)
			{
				CreatureMetadata nei_cre = buff.targetTypes[j];
				if(nei_cre.className == nei_stack.creature.metadata.className)
				{
					receiverCount++;
					break;
				}
			}
			if(receiverCount == minUnitsRequired)
			{
				return receiverCount;
			}
		}
		return receiverCount;
	}

	/// <summary>
	/// Counts hostile stacks, stopping at the minimum. The result is the smaller of the hostile
	/// count and minUnitsRequired; for example, 5 hostiles with a minimum of 2 gives 2.
	/// </summary>
	private int FindMassBuffTargetsEnemy(ActionBuffRandom buff, int minUnitsRequired)
    {
		int receiverCount = 0;
		foreach(CreatureStack enemy in _enemies)
		{
			receiverCount++;
			if(receiverCount == minUnitsRequired)
			{
				return receiverCount;
			}
		}
		return receiverCount;
	}

	/// <summary>
	/// Weighted draw by power among own stacks of the mover's faction at or below the given level,
	/// with priority 500.
	/// </summary>
	private void FindBuffTargetsCheckFaction(Creature c, int level, ref int actionPriority, ref FieldTile target, ref FieldTile from)
    {
		_possibleTargets.Clear();

		actionPriority = 0;
		target = null;

		for(int i = 0; i < _mover.player.aliveArmy.Count; i++)
		{
			CreatureStack stack = _mover.player.aliveArmy[i];
			if(c.metadata.faction != stack.creature.metadata.faction || stack.creature.metadata.level > level)
            {
				continue;
			}
			_possibleTargets.Add(new PossibleTarget { target = stack.tile, priority = stack.power });
		}

		if(target == null && _possibleTargets.Count > 0)
		{
			target = GetRandomTarget();
			actionPriority = 500;
		}
	}

	/// <summary>
	/// Weighted draw by power among own stacks at or below the given level, with priority 500.
	/// </summary>
	private void FindBuffTargets(Creature c, int level, ref int actionPriority, ref FieldTile target, ref FieldTile from)
	{
		_possibleTargets.Clear();

		actionPriority = 0;
		target = null;

		for(int i = 0; i < _mover.player.aliveArmy.Count; i++)
		{
			CreatureStack stack = _mover.player.aliveArmy[i];
			if(stack.creature.metadata.level > level)
			{
				continue;
			}
			_possibleTargets.Add(new PossibleTarget { target = stack.tile, priority = stack.power });
		}

		if(target == null && _possibleTargets.Count > 0)
		{
			target = GetRandomTarget();
			actionPriority = 500;
		}
	}

	/// <summary>
	/// A stack counts when the buff lists no target types, or when its class is listed and it does
	/// not already carry an effect whose id equals the first effect's class name. Counting stops at
	/// the minimum.
	/// </summary>
	private int FindMassBuffTargets(ActionBuffAll buff, int minUnitsRequired)
	{
		int receiverCount = 0;
		for(int i = 0; i < _mover.player.aliveArmy.Count; i++)
		{
			CreatureStack nei_stack = _mover.player.aliveArmy[i];
			bool isTarget = buff.targetTypes.Length == 0;
			for(int j = 0; j < buff.targetTypes.Length; j++)
			{
				CreatureMetadata nei_cre = buff.targetTypes[j];
				if(nei_cre.className == nei_stack.creature.metadata.className)
				{
					bool is_affected = false;
					if((object)nei_stack.effects != null)
					{
						foreach(CreatureStackEffect e in nei_stack.effects)
						{
							if(e.id == buff.effects[0].effect.className)
							{
								is_affected = true;
								break;
							}
						}
					}
					if(!is_affected)
					{
						isTarget = true;
					}
					break;
				}
			}
			if(isTarget)
			{
				receiverCount += 1;
			}
			if(receiverCount == minUnitsRequired)
			{
				return receiverCount;
			}
		}
		return receiverCount;
	}

	/// <summary>
	/// Roulette draw: val falls in [0, sum) and each entry takes its slice in order. Example:
	/// priorities 3 and 1 give the first entry for val 0–2 and the second for 3. The first entry is
	/// returned when no slice matched.
	/// </summary>
	private FieldTile GetRandomTarget()
	{
		int sum = 0;
		foreach(PossibleTarget item in _possibleTargets)
		{
			sum += item.priority;
		}
		
		int val = random.Range(0, sum);
		foreach(PossibleTarget item in _possibleTargets)
		{
			if(val < item.priority)
			{
				return item.target;
			}
			val -= item.priority;
		}
		return _possibleTargets.Count > 0 ? _possibleTargets[0].target : null;	
	}

	/// <summary>
	/// Same roulette as GetRandomTarget over any candidate list, defaulting to _possibleActions. An
	/// empty list yields a default struct with no target and no special.
	/// </summary>
	private PossibleAction GetRandomAction(List<PossibleAction> actions = null)
	{
		if(actions == null)
			actions = _possibleActions;
		
		int sum = 0;
		foreach(PossibleAction item in actions)
		{
			sum += item.priority;
		}
		int val = random.Range(0, sum);
		foreach(PossibleAction item in actions)
		{
			if(val < item.priority)
			{
				return item;
			}
			val -= item.priority;
		}
		return actions.Count > 0 ? actions[0] : default(PossibleAction);
	}

	/// <summary>
	/// Roulette over the spell candidates, with the same fallback to the first entry.
	/// </summary>
	private PossibleAction GetRandomSpell()
	{
		int sum = 0;
		foreach(PossibleAction item in _possibleSpells)
		{
			sum += item.priority;
		}
		
		int val = random.Range(0, sum);
		foreach(PossibleAction item in _possibleSpells)
		{
			if(val < item.priority)
			{
				return item;
			}
			val -= item.priority;
		}
		return _possibleSpells.Count > 0 ? _possibleSpells[0] : default(PossibleAction);	
	}
	
	/// <summary>
	/// A tile qualifies as an attack position if it is free and is either the current tile or
	/// strictly closer than the action points.
	/// </summary>
	private bool CanGoToAct(FieldTile tile)
	{
		return tile != null && tile.IsFreeFor(_mover) &&
			(tile == _mover.tile || scene.GetDistance(_mover.tile.index, tile.index, _mover) < _moverActionPoints);
	}

	/// <summary>
	/// Chooses the default attack's main target. A still-living memorized target that the action
	/// can reach wins outright. Otherwise a target is drawn by weight among hostiles, or from the
	/// berserk search. A slow melee attacker may plan a flanking approach. With no reachable target
	/// it aims at the best hostile and may propose waiting. A final Wait or Defend is always added.
	/// </summary>
	private FieldTile DecideOffensive()
	{
		if(_defaultAction == null)
		{
			return null;
		}
		
		// Per-decision cache of priority pairs keyed by tile index, shared by both target scans
		// below.
		Dictionary<IntVector2, PriorityPair> priorityCache = new Dictionary<IntVector2, PriorityPair>(IntVector2.equalityComparer);
		FieldTile chosenTarget = null;
		
		object memorized;
		FieldTile memorizedTargetTile = null;
		if(_mover.scriptData.TryGetValue("memorizedTarget", out memorized) && memorized != null)
		{
			FieldTile memorizedTile = (FieldTile)memorized;
			if(memorizedTile.creature != null && !memorizedTile.creature.isDead)
			{
				memorizedTargetTile = memorizedTile;
			}
		}
		
		bool berserk = _moverAttributes.custom.Bool("berserk");
		
		foreach(ActionTarget at in _defaultAction.EnumerateCreatureTargets())
		{
			if(!IsEnemy(at.stack))
			{
				continue;
			}
			if(memorizedTargetTile && at.stack.tile == memorizedTargetTile)
			{
				if(debugAI)
				{
					Debug.Log("Remembered: " + memorizedTargetTile.creature.name, memorizedTargetTile.creature.gameObject);
				}
				chosenTarget = memorizedTargetTile;
				break;
			}
			if(berserk)
			{
				continue;
			}
			// Target weights are the priority value × 10, rounded up, so small positive values
			// still get a chance.
			int pr = (int)(long)Fix64.Ceiling(CalculateTargetPriority(_defaultAction, at.stack, priorityCache).value * (Fix64)10);
			
			_possibleTargets.Add(new PossibleTarget {
				target = at.stack.tile,
				priority = pr
			});
		}

		if(berserk)
		{
			PossibleAction val = BerserkSearchTarget();
			_possibleActions.Add(val);
			return val.target;
		}

		if(chosenTarget == null && _possibleTargets.Count > 0)
		{
			chosenTarget = GetRandomTarget();
		}

		if(chosenTarget != null)
		{
			FieldTile closestByTile = null;
			// Flanking applies only to a melee mover with more than one action point, effective
			// speed below 5, exactly one candidate target, and a target weaker than the mover.
			if(!_mover.creature.isShooter && _moverActionPoints > 1 && _moverAttributes.effectiveSpeed < 5 &&
				_possibleTargets.Count == 1 && chosenTarget.creature.power < _mover.power) //1<speed<5
			{
				int mn = int.MaxValue;
				CreatureStack closestBy = null;
				foreach(CreatureStack creature in _enemies)
				{
					if(creature.tile == chosenTarget)
					{
						continue;
					}
					ActionBase enemyAction = creature.creature.GetDefaultAction();
					if(enemyAction == null)
					{
						continue;
					}
					enemyAction.UpdateState();
					int dist = scene.GetDistance(_mover.tile.index, creature.tile.index, _mover);
					if(dist >= mn)
					{
						continue;
					}
					// Finds the nearest other hostile whose default action threatens an ally,
					// counting threats to the mover itself only when that hostile is a shooter.
					foreach(ActionTarget at in enemyAction.EnumerateCreatureTargets())
					{
						if(creature.creature.isShooter || at.stack.tile != _mover.tile)
						{
							if(IsAlly(at.stack))
							{
								mn = dist;
								closestBy = creature;
								break;
							}
						}
					}
				}
				if(closestBy != null)
				{
					if(debugAI)
					{
						Debug.Log("Nearest: " + closestBy.name);
					}
					mn = int.MaxValue;
					// Among neighbours of the chosen target the mover can reach, picks the one
					// nearest that threatening hostile. Staying on the current tile counts as no
					// flanking move.
					foreach(FieldTile neighbor in chosenTarget)
					{
						if(!CanGoToAct(neighbor))
						{
							continue;
						}
						int dist = scene.GetDistance(neighbor.index, closestBy.tile.index, _mover);
						if(dist < mn)
						{
							closestByTile = neighbor != _mover.tile ? neighbor : null;
							mn = dist;
						}
					}
				}
			}

			if(closestByTile != null)
			{
				// Flanking gets weight 2000, far above the 100 of a plain attack, so it is
				// strongly favoured when found.
				_possibleActions.Add(new PossibleAction {
					moveTo = closestByTile,
					target = chosenTarget,
					priority = 2000
				});
			}
			else
			{
				_possibleActions.Add(new PossibleAction { target = chosenTarget, priority = 100 });
			}
		}
		else
		{
			// When nothing is in reach, waiting is proposed if some hostile with points left has
			// higher initiative. Its weight is 50 + 200 × faster/all, or 0 when _wait is off.
			// Example: 1 faster stack out of 4 gives 100.
			if(!_mover.isWaiting && scene.currentActor.type == BattleSceneActorType.Creature)
			{
				int all_cou = 0;
				int fast_cou = 0;
				foreach(CreatureStack enm in scene.aliveCreatures)
				{
					if(IsEnemy(enm))
					{
						if(enm.GetActionPoints() > 0 && enm.GetEffectiveAttributes().initiative > _moverAttributes.initiative)
						{
							fast_cou += 1;
						}
						all_cou += 1;
					}
				}
				if(fast_cou > 0)
				{
					_possibleActions.Add(new PossibleAction
					{
						special = PossibleActionSpecial.Wait,
						priority = _wait ? 50 + 200 * fast_cou/all_cou : 0
					});
				}
			}
			
			Fix64 resultValue = Fix64.One;
			FieldTile possibleTarget = null;
			// The first hostile with any path becomes the target, and later reachable ones replace
			// it only with a higher value. Until a reachable one appears, unreachable hostiles
			// scoring above 1 are kept as a fallback.
			foreach(CreatureStack enemy in _enemies)
			{
				Fix64 pr = CalculateTargetPriority(_defaultAction, enemy, priorityCache).value;
				bool canAttack = scene.GetDistance(_mover.tile.index, enemy.tile.index, _mover) < int.MaxValue;
				
				if(chosenTarget != null)
				{
					if(canAttack && pr > resultValue)
					{
						resultValue = pr;
						chosenTarget = enemy.tile;
					}
				}
				else
				{
					if(canAttack)
					{
						resultValue = pr;
						chosenTarget = enemy.tile;
					}
					else if(pr > resultValue)
					{
						resultValue = pr;
						possibleTarget = enemy.tile;
					}
				}
			}
			
			if(chosenTarget != null)
			{
				PossibleAction act = new PossibleAction { target = chosenTarget, priority = 50 };
				_possibleActions.Add(act);
			}
			else if(possibleTarget != null)
			{
				_possibleActions.Add(new PossibleAction { target = possibleTarget, priority = 50 });
			}
		}
			
		if(!_mover.isWaiting && chosenTarget != null)
		{
			int pr = 0;
			
			if(_mover.creature.isShooter)
			{
				ActionRanged ranged = _defaultAction as ActionRanged;
				// A shooter with a target out of range proposes a Wait worth 1000 when several
				// conditions all hold. Its proximity shots are penalised and it is not in
				// proximity now. The target can still act with initiative at least equal to the
				// mover's. None of the target's available actions can currently reach an ally.
				if(ranged != null && ranged.range >= 0 && scene.GetDistance(_mover.tile.index, chosenTarget.index, null) > ranged.range &&
					ranged.proximityDamageFactor < 1f && !ranged.inProximity && chosenTarget.creature.GetActionPoints() > 0 &&
					chosenTarget.creature.GetEffectiveAttributes().initiative >= _moverAttributes.initiative)
				{
					bool saveFromDefeat = false;
					foreach(ActionBase enemyOption in chosenTarget.creature.creature.EnumerateAvailableActions())
					{
						foreach(ActionTarget neigborOptionCheck in enemyOption.EnumerateCreatureTargets())
						{
							if(IsAlly(neigborOptionCheck.stack))
							{
								saveFromDefeat = true;
								break;
							}							
						}
						
						if(saveFromDefeat)
						{
							break;
						}
					}
					if(!saveFromDefeat)
					{
						pr = 1000;
					}
				}
			}
			
			_possibleActions.Add(new PossibleAction {
				special = PossibleActionSpecial.Wait,
				priority = pr
			});
		}
		
		else
		{
			// A waiting stack, or one without a target, gets a zero-weight Defend, which is picked
			// only if no other candidate has weight.
			_possibleActions.Add(new PossibleAction {
				special = PossibleActionSpecial.Defend,
				priority = 0
			});
		}
		
		return chosenTarget;
	}
	
	/// <summary>
	/// Scores a hostile stack. k is min(1, hitPoints / averageDamage) squared, or 1 with no damage.
	/// value is min(hitPoints, averageDamage) / (1 + 0.3 × pathDistance), with a divisor of 4 if
	/// there is no path. It is doubled for shooters, × 1.5 when the target is in the initiative
	/// line, doubled when no retaliation is expected, and × the threat coefficient. Immobile melee
	/// targets get × 0.3, skipping turns ÷ 10, neutrals ÷ 2. Example: 60 HP, 40 damage, distance 5
	/// gives 16.
	/// </summary>
	private PriorityPair CalculateTargetPriority(ActionBase action, CreatureStack target, Dictionary<IntVector2, PriorityPair> priorityCache)
	{
		IntVector2 index = target.tile.index;
		
		if(priorityCache != null)
		{
			PriorityPair pair;
			if(priorityCache.TryGetValue(index, out pair))
			{
				return pair;
			}
		}
		
		Fix64 averageDamage = action.GetAverageDamage(target);
		int total = target.totalHitPoints;
		Fix64 mult = averageDamage == Fix64.Zero ? Fix64.One : Fix64.Min(Fix64.One, (Fix64)total / averageDamage);
		mult *= mult;
		
		FieldTile dummy;
		int dist = scene.GetDistance(_mover.tile.index, index, _mover);
		ActionBase targetAction = target.creature.GetDefaultAction();
		if(targetAction != null)
		{
			targetAction.UpdateState();
		}
		Fix64 distMultiplier = dist != int.MaxValue ? Fix64.One + (Fix64)dist * (Fix64)3 / (Fix64)10 : (Fix64)4;
		Fix64 pr = Fix64.Min((Fix64)total, averageDamage) / distMultiplier;
		if(target.creature.isShooter)
		{
			pr *= (Fix64)2;
		}
		
		if(scene.initiativeLine.Contains(target))
		{
			pr *= (Fix64)3/(Fix64)2;
		}
		
		if(target.CheckRetaliate(_mover, false, true) == null)
		{
			pr *= (Fix64)2;
		}
		
		if(debugAI)
		{
			PPDebug.AppendLabel((pr / Fix64.Min((Fix64)total, averageDamage) * distMultiplier).ToString(), target.transform, Color.gray);
		}
		Fix64 tcof = Fix64.Zero;
		CreatureAttributes tatt = target.GetEffectiveAttributes();
		if(targetAction != null)
		{
			// Threat coefficient: for each of the mover's stacks the target could attack, the
			// turns needed are 0 if within its current points, else (steps − points)/speed + 1.
			// These are sorted, and entry t adds (1 + 1/(1 + turns))/(t + 1). Example: turns 0 and
			// 1 give 2 + 0.75 = 2.75.
			List<int> av = new List<int>(_mover.player.aliveArmy.Count);
			int tap = target.GetActionPoints();
			foreach(CreatureStack stack in _mover.player.aliveArmy)
			{
				if(!targetAction.CanTarget(stack.tile))
				{
					continue;
				}
				
				int ent = 100;
				int dis = targetAction.GetDistanceToAct(stack.tile, out dummy);
				if(dis >= 0 && tatt.speed > 0)
				{
					int nc = dis + 1;
					if(nc <= tap)
					{
						ent = 0;
					}
					else
					{
						ent = (nc - tap - 1) / tatt.speed + 1;
					}
					av.Add(ent);
				}
			}
			av.Sort();

			for(int t = 0; t < av.Count; t++)
			{
				tcof += (Fix64.One + Fix64.One / (Fix64)(1 + av[t])) / (Fix64)(t + 1);
			}
			pr *= tcof;
		}
		
		if(debugAI)
		{
			PPDebug.AppendLabel(tcof.ToString(), target.transform, Color.red);
		}
		
		if(!target.creature.isShooter && tatt.effectiveSpeed == 0)
		{
			pr = pr * (Fix64)3/(Fix64)10;
		}

		if(tatt.custom.Bool("skipTurn"))
		{
			pr /= (Fix64)10;
		}
		
		if(target.player.side != _mover.player.side && target.player.side == PlayerSide.Neutral)
		{
			pr /= (Fix64)2;
		}
		
		PriorityPair resultPair = new PriorityPair() { value = pr, k = mult };
		if(priorityCache != null)
		{
			priorityCache[index] = resultPair;
		}
		if(debugAI)
		{
			PPDebug.AppendLabel(((int)(long)pr * 10).ToString(), target.transform, Color.yellow);
		}
		return resultPair;
	}
	
	/// <summary>
	/// Berserk target search: a breadth-first walk from the mover through passable tiles. Every
	/// newly seen occupied neighbour, of any side, becomes an attack candidate from the current
	/// tile, weighted by the berserk table at that distance. Expansion stops once the dequeued
	/// distance reaches the action points and a candidate exists. One candidate is drawn by weight.
	/// </summary>
	private PossibleAction BerserkSearchTarget()
	{
		List<PossibleAction> actions = new List<PossibleAction>();
		BattleScene scene = SingletonBehaviour<BattleScene>.current;
		UtilityMap map = scene.AcquireUtilityMap();
		
		map.map[_mover.tile.tileX, _mover.tile.tileY].marked = true;
		map.map[_mover.tile.tileX, _mover.tile.tileY].value = 0;
		// Flag 0 marks tiles already turned into candidates; setting it on the start tile keeps
		// the mover from targeting itself.
		map.map[_mover.tile.tileX, _mover.tile.tileY].SetFlag(0, true);
		map.queue.Enqueue(new IntVector2(_mover.tile.tileX, _mover.tile.tileY));
		int pointsLeft = _moverActionPoints;
		
		while(map.queue.Count > 0)
		{
			IntVector2 c = map.queue.Dequeue();
			if(map.map[c.x, c.y].value >= _moverActionPoints && actions.Count > 0)
				break;
			FieldTile fieldTile = scene.field.GetTileAtIndex(c);
			
			for(int k = 0; k < 6; k++)
			{
				IntVector2 n = c + Utilities.Directions[k];
				FieldTile t = scene.field.GetTileAtIndex(n);
				
				if(t != null && t.creature != null && !map.map[n.x, n.y].GetFlag(0))
				{
					int state = Mathf.Clamp(map.map[c.x, c.y].value, 0, Tables.WeightBerserkMode.Length-1);
					map.map[n.x, n.y].SetFlag(0, true);
					actions.Add(new PossibleAction {
							action = _defaultAction,
							moveTo = fieldTile,
							priority = Tables.WeightBerserkMode[state],
							target = t
						});
				}
				
				if(t == null || map.map[n.x, n.y].marked || !_mover.creature.CanPassThroughTile(t))
				{
					continue;
				}
				
				map.queue.Enqueue(n);
				map.map[n.x, n.y].marked = true;
				map.map[n.x, n.y].value = map.map[c.x, c.y].value + 1;
			}
		}
		
		PossibleAction targetAct = GetRandomAction(actions);
		
		// A berserk shooter moves only as far as needed. BerserkFindMoveTo walks back along
		// decreasing distances to a free tile within one less than the action points, or to the
		// start.
		if(_mover.creature.isShooter)
		{
			int x = targetAct.moveTo.tileX;
			int y = targetAct.moveTo.tileY;
			if(BerserkFindMoveTo(ref map, pointsLeft - 1, ref x, ref y))
			{
				targetAct.moveTo = scene.field.GetTileAtIndex(x, y);
			}
		}
		
		return targetAct;
	}
	
	/// <summary>
	/// Follows the distance map downhill from x, y. It returns the first tile that is free for the
	/// mover and within pointsLeft, or the start tile at value 0. It returns false when no
	/// neighbour has the next lower value.
	/// </summary>
	private bool BerserkFindMoveTo(ref UtilityMap map, int pointsLeft, ref int x, ref int y)
	{
		BattleScene scene = SingletonBehaviour<BattleScene>.current;
		UtilityTile current = map.map[x, y];
		int curX = x;
		int curY = y;
		while(true)
		{
			if(current.value == 0)
			{
				x = curX;
				y = curY;
				return true;
			}
			FieldTile tile = scene.field.GetTileAtIndex(curX, curY);
			if(tile.IsFreeForCreature(_mover.creature) && current.value <= pointsLeft)
			{
				x = curX;
				y = curY;
				return true;
			}
			bool wasFound = false;
			foreach(IntVector2 dir in Utilities.Directions)
			{
				int neighborX = curX + dir.x;
				int neighborY = curY + dir.y;
				FieldTile neighborTile = scene.field.GetTileAtIndex(neighborX, neighborY);
				if(neighborTile == null)
				{
					continue;
				}
				if(map.map[neighborX, neighborY].value == current.value - 1)
				{
					curX = neighborX;
					curY = neighborY;
					current = map.map[neighborX, neighborY];
					wasFound = true;
					break;
				}
			}
			if(!wasFound)
			{
				return false;
			}
		}
	}

	/// <summary>
	/// Weighted target entry for GetRandomTarget.
	/// </summary>
	private struct PossibleTarget
	{
		public FieldTile target;
		public int priority;
	}
	
	/// <summary>
	/// Kind of a candidate. None means a targeted action or a plain move, and the others are
	/// handled directly by ProcessAction.
	/// </summary>
	private enum PossibleActionSpecial
	{
		None,
		Wait,
		Defend,
		Escape,
		Spell
	}
	
	/// <summary>
	/// A scored candidate: optional action, target tile, tile to move to first, tile to remember
	/// for the next decision, and roulette weight.
	/// </summary>
	private struct PossibleAction
	{
		public PossibleActionSpecial special;
		public FieldTile target;
		public FieldTile moveTo;
		public ActionBase action;
		public FieldTile memorize;
		public int priority;
		public string debug;
		
		/// <summary>
		/// Debug text. Special kinds show their kind and weight; targeted candidates show the
		/// action name, coloured for spells, and the target; plain moves show the tile.
		/// </summary>
		public override string ToString()
		{
			if(special != PossibleActionSpecial.None && special != PossibleActionSpecial.Spell)
			{
				return special + ",  " + priority + "(" + debug + ")";
			}
			if(target != null)
			{
				string name = action != null ? action.className : null;
				if(special == PossibleActionSpecial.Spell && !PPText.IsNullOrWhiteSpace(name))
				{
					name = "<color=blue>" + name + "</color>";
				}
				return (PPText.IsNullOrWhiteSpace(name) ? string.Empty : name  + " -> ") +
					(target.creature != null ? target.creature.name : target.name) + ",  " + priority + "(" + debug + ")";
			}
			if(moveTo != null)
			{
				return moveTo.name + ",  " + priority + "(" + debug + ")";
			}
			return "nothing";
		}
	}

	/// <summary>
	/// Result of CalculateTargetPriority: value is the attack desirability, and k is the squared
	/// kill ratio used to scale special-ability priorities.
	/// </summary>
	private struct PriorityPair
	{
		public Fix64 value;
		public Fix64 k;
	}
	
	/// <summary>
	/// Signature of a distance-marking routine that DecideRangedEscape can use instead of the
	/// scene's walking distances.
	/// </summary>
	private delegate void MarkEscapeDistance(ref UtilityMap map, int x0, int y0, CreatureStack stack);
}
