/*
 * Runs the battle as one coroutine started from Start: Logic configures and loads the field, then
 * runs Round until the battle is over. Each round fills the initiative line with living stacks and
 * gives Turn to the first by CompareCreatureInitiative; a turn runs the stack's effects and asks
 * its player for decisions through Decide, and Process carries each decision out as a move,
 * action, defence or end of battle. Battle scripts and the tutorial are called at fixed phases
 * throughout. EndBattle runs once: it writes BattleResult, gives rewards, saves the player and
 * shows the end popup, whose OK leaves for the previous scene.
 */
using System.Collections;
using System.Collections.Generic;
using BravelandOnline;
using RalteNex;
using BravelandOnline.Core;
using LitJson;
using UnityEngine;

// The battle screen. Its configuration sets it up; it places the armies' creature stacks on the hex field,
// gives the stacks their turns in initiative order, asks each stack's player for decisions and carries
// them out, runs the rounds and ends the battle in a win or a loss.
public partial class BattleScene : SingletonBehaviour<BattleScene>
{
	/// <summary>
	/// The scene Leave loads; null or empty goes to main.
	/// </summary>
	public static string previousScene;
	public static string nodeName;
	public static string eventName;

	public Field field;
	public BattleSceneUI ui;
	public BattleSceneTimer battleSceneTimer;
	public Transform placeables;
	public Camera uiCamera;
	public Camera worldCamera;
	public StandardDefenseEffect defenseEffect;
	public BattleEndPopup battleEndPopupPrototype;

	public bool aiBattleActivated;
	public bool isRaidbossBattle;
	public bool showEncountered = true;
	public bool hideHealing;
	public bool disableHover;
	public bool zoomIn;
	public bool killAll;
	/// <summary>
	/// The single target of a Kill decision when killAll is off.
	/// </summary>
	public CreatureStack kill;
	public int spellsAppliedEnemy;
	public int spellsAppliedAlly;

	readonly List<BattlePlayerBase> _players = new List<BattlePlayerBase>();
	readonly List<CreatureStack> _totalCreatures = new List<CreatureStack>();
	readonly List<CreatureStack> _aliveCreatures = new List<CreatureStack>();
	readonly List<IBattleSceneActor> _initiativeLine = new List<IBattleSceneActor>();
	readonly List<CreatureStack> _pendingTileActions = new List<CreatureStack>();
	BattleDecision _decision;
	/// <summary>
	/// Set when the current stack's turn is over; Decide stops asking.
	/// </summary>
	bool _turnOver;
	/// <summary>
	/// Set once by EndBattle; it ends the turn, round and Logic loops.
	/// </summary>
	bool _battleOver;
	/// <summary>
	/// Actions the current stack has beyond the one that would end its turn; reset each turn.
	/// </summary>
	int _extraActions;
	/// <summary>
	/// When the first round began, for battleTime.
	/// </summary>
	float _startTime;

	public BattleConfiguration configuration { get; private set; }
	public BattleSceneScript[] scripts { get; private set; }
	public BattleRandom random { get; private set; }
	public BattleLog log { get; set; }
	public BattleTutorial tutorial { get; set; }

	public List<BattlePlayerBase> players { get { return _players; } }
	public BattlePlayerBase userPlayer { get; private set; }
	public BattlePlayerBase cpuPlayer { get; private set; }
	public BattlePlayerBase neutralPlayer { get; private set; }
	public BattlePlayerBase currentPlayer { get; private set; }
	public IBattleSceneActor currentActor { get; private set; }
	public CreatureStack currentStack { get; private set; }
	public List<CreatureStack> totalCreatures { get { return _totalCreatures; } }
	public List<CreatureStack> aliveCreatures { get { return _aliveCreatures; } }
	public List<IBattleSceneActor> initiativeLine { get { return _initiativeLine; } }

	public int currentRound { get; private set; }
	public int actionNumber { get; private set; }
	public float battleTime { get; private set; }
	public ActionBase retaliation { get; private set; }
	public bool skipPhase { get; set; }
	public bool processingPlayerInput { get; private set; }
	public bool isFinished { get { return _battleOver; } }

	public bool disableTasks
	{
		get { return configuration != null && configuration.disableTasks; }
	}

	public BattleDecision decision
	{
		get { return _decision; }
	}

	public void SetDecision(BattleDecision value)
	{
		_decision = value;
	}

	// The order of turns: waiting stacks last, then higher initiative, speed and power first, then a random draw.
	public static int CompareCreatureInitiative(IBattleSceneActor a, IBattleSceneActor b)
	{
		// Waiting stacks sort after all others, whatever their initiative.
		if (a.isWaitingOrder != b.isWaitingOrder)
			return a.isWaitingOrder ? 1 : -1;
		if (a.initiative != b.initiative)
			return b.initiative.CompareTo(a.initiative);
		if (a.speedOrder != b.speedOrder)
			return b.speedOrder.CompareTo(a.speedOrder);
		if (a.powerOrder != b.powerOrder)
			return b.powerOrder.CompareTo(a.powerOrder);
		// The last tie goes to the lower randomOrder.
		return a.randomOrder.CompareTo(b.randomOrder);
	}

	protected override void DoAwake()
	{
		configuration = BattleConfiguration.GrabConfiguration(this);
		// One seeded random for the whole battle, shared with the AI.
		random = new BattleRandom(Random.Range(int.MinValue, int.MaxValue));
		AILogicState.instance.random = random;
		// Defaults are added when the scene holds no timer or defense effect.
		if (!battleSceneTimer)
			battleSceneTimer = gameObject.AddComponent<BattleSceneTimer>();
		if (!defenseEffect)
			defenseEffect = gameObject.AddComponent<StandardDefenseEffect>();
		// Cleared before the configuration and scripts fill it in.
		BattleResult.Reset();
		PrepareField();
		// The new game's first battle (battle_start, which the licence check loads straight) holds its tutorial and
		// no configuration; it goes on to the city.
		var tutorialLogic = GetComponent<BattleTutorialLogic>();
		if (configuration == null && tutorialLogic is StartTutorial)
		{
			configuration = new StartTutorialBattleConfiguration();
			// With previousScene cleared, Leave falls back to main.
			previousScene = null;
		}
		if (configuration != null)
			configuration.AwakeBattleScene(this);
		// A tutorial already set, by the configuration for example, is kept.
		if (tutorial == null && tutorialLogic)
		{
			tutorialLogic.scene = this;
			tutorial = new BattleTutorial(tutorialLogic);
		}
	}

	void Start()
	{
		StartCoroutine(Logic());
	}

	// The auto battle button hands the user's side to the AI and back.
	void Update()
	{
		// One press flips the flag and the button's selected state together.
		if (ui && ui.aiBattleButton.fireAction)
			ui.aiBattleButton.isSelected = aiBattleActivated = !aiBattleActivated;
	}

	void OnDestroy()
	{
		if (configuration != null)
			configuration.Dispose();
	}

	IEnumerator Logic()
	{
		// The loader is hidden only after the armies are loaded and the Loaded scripts have run.
		var loader = Loader.FinishLoading();
		// Gathered once here; RunScripts uses this array for every phase.
		scripts = GetComponents<BattleSceneScript>();
		// Configure scripts run before any player exists, Loaded scripts after every stack has
		// joined.
		yield return RunScripts(BattleSceneScript.Phase.Configure);
		CreatePlayers();
		LoadArmies();
		yield return RunScripts(BattleSceneScript.Phase.Loaded);
		loader.Hide();
		if (ui)
		{
			ui.Configure(this);
			ui.aiBattleButton.IsEnabled = configuration != null && configuration.isAiBattleAllowed;
		}
		foreach (var player in _players)
		{
			player.Initialize(ui ? ui.rageButton : null);
			// Each player gets the rage button and the hero spot for its location.
			player.InitializeHero(BattleHeroSpot.Find(player.location));
		}
		if (configuration != null)
			configuration.BattleStart(this);
		yield return RunScripts(BattleSceneScript.Phase.Show);
		yield return RunScripts(BattleSceneScript.Phase.Start);
		yield return TutorialPhase(BattleTutorialPhase.BattleStart);
		// battleTime counts from here, after the start phases and tutorial.
		_startTime = Time.time;

		while (!_battleOver)
			yield return Round();
	}

	IEnumerator Round()
	{
		currentRound++;
		// Every stack's turn is reset, dead ones included.
		foreach (var stack in _totalCreatures)
			stack.ResetTurn();
		yield return RunScripts(BattleSceneScript.Phase.StartRound);
		// Each player's new turn finishes before the next one starts.
		foreach (var player in _players.ToArray())
			yield return player.StartNewTurn();
		yield return TutorialPhase(BattleTutorialPhase.RoundStart);

		// The line starts with every living stack; InstantiateCreature can add more during the
		// round.
		_initiativeLine.Clear();
		foreach (var stack in _aliveCreatures)
			_initiativeLine.Add(stack);
		while (!_battleOver && CheckBattleEnd() == null)
		{
			// Expired actors and stacks done for the round leave before each pick, and the line is
			// sorted again since waiting and initiative can change mid-round.
			_initiativeLine.RemoveAll(a => a.expired || a.type == BattleSceneActorType.Creature && ((CreatureStack)a).hasFinishedTurn);
			if (_initiativeLine.Count == 0)
				break;
			_initiativeLine.Sort(CompareCreatureInitiative);
			yield return Turn(_initiativeLine[0]);
		}
		yield return TutorialPhase(BattleTutorialPhase.RoundEnd);

		var result = CheckBattleEnd();
		// Checked again after the round's tutorial phase; only a decided result ends the battle.
		if (!_battleOver && result != null)
			yield return EndBattle(result.Value, BattleWinMode.Normal);
	}

	IEnumerator Turn(IBattleSceneActor actor)
	{
		// An instant actor acts through the stack it holds; only a Creature actor is the stack's
		// own turn.
		var stack = actor.type == BattleSceneActorType.Creature ? (CreatureStack)actor : ((InstantCreatureActor)actor).stack;
		bool ownTurn = actor.type == BattleSceneActorType.Creature;
		// True when this turn is the stack's return after waiting.
		bool waitingTurn = stack.isWaiting;
		currentActor = actor;
		currentStack = stack;
		currentPlayer = stack.player;
		_turnOver = false;
		_extraActions = 0;
		actor.StartTurn();
		// Every living stack is told whose turn begins, over a copy of the list.
		foreach (var other in _aliveCreatures.ToArray())
			other.NextCreatureTurn(stack);

		// The tutorial can set skipPhase to take over the whole turn.
		skipPhase = false;
		yield return TutorialPhase(BattleTutorialPhase.TurnStart);
		if (!skipPhase)
		{
			// Either the stack's flag or the SkipTurn attribute skips the decisions; the effects
			// still run.
			bool skip = stack.skipTurn || stack.GetEffectiveAttributes().custom.Bool(CreatureAttributes.SkipTurn);
			if (ownTurn && !waitingTurn)
				stack.InitializeTurn();
			if (ownTurn)
				yield return EffectsTurn(stack, true, waitingTurn);
			if (!skip && !stack.isDead)
				yield return Decide(stack, waitingTurn);
		}
		// True when the stack chose to wait this turn: it stays in the line, sorted last, and its
		// after-turn effects wait for its later turn.
		bool waits = ownTurn && stack.isWaiting && !waitingTurn && !stack.isDead;
		if (ownTurn && !stack.isDead && !waits)
			yield return EffectsTurn(stack, false, waitingTurn);
		if (!waits)
		{
			actor.FinishTurn();
			// The actor leaves the line; Round's filter would also drop a finished stack.
			_initiativeLine.Remove(actor);
		}
		yield return TutorialPhase(BattleTutorialPhase.TurnEnd);
		currentStack = null;
		currentActor = null;
	}

	// The effects' turn hooks. Before each turn: OnBeforeNewTurn, and OnNewTurn of those that activate before the turn
	// (on a waiting turn only if they ask for it). After the stack's last turn of the round: OnNewTurn of the others.
	IEnumerator EffectsTurn(CreatureStack stack, bool before, bool waitingTurn)
	{
		if (!stack.hasEffects)
			yield break;
		var animationSequence = AnimationSequence.Acquire();
		foreach (var effect in stack.effects.ToArray())
		{
			// A stack killed by one of its effects stops the rest.
			if (stack.isDead)
				break;
			if (before)
				yield return effect.OnBeforeNewTurn(animationSequence);
			// OnNewTurn runs before the turn for effects that activate before it, after for the
			// others; on a waiting return, before-turn effects need activateOnWaiting.
			if (effect.activateBeforeTurn == before && (!before || !waitingTurn || effect.activateOnWaiting))
				yield return effect.OnNewTurn(animationSequence);
		}
		while (!animationSequence.CheckFinished())
			yield return null;
		animationSequence.Release();
		// Effects that went inactive are removed once all animations are over.
		RemoveEffects(stack, e => !e.isActive);
	}

	// Asks the stack's player for decisions until the turn is over; a player who keeps deciding what can't be done loses the turn.
	IEnumerator Decide(CreatureStack stack, bool waitingTurn)
	{
		bool newCreature = true;
		int ignored = 0;
		// The loop also ends when the stack starts or stops waiting, or after 3 decisions in a row
		// that Process didn't carry out.
		while (!_turnOver && !_battleOver && !stack.isDead && !stack.skipTurn && stack.isWaiting == waitingTurn && ignored < 3)
		{
			// Rebuilt before each decision, since the last action may have changed the field.
			RecalculateActionMap();
			RefreshActionButtons(stack);
			_decision = BattleDecision.None;
			skipPhase = false;
			var state = currentPlayer.GetDecisionState(this, stack, false);
			yield return TutorialPhase(BattleTutorialPhase.Decide);
			if (!skipPhase)
			{
				state.scene = this;
				// processingPlayerInput is true only while the state runs.
				processingPlayerInput = true;
				yield return RunState(state, newCreature);
				processingPlayerInput = false;
			}
			newCreature = false;
			yield return TutorialPhase(BattleTutorialPhase.Decided);
			// The player can rewrite the decision through the ref before it is processed.
			yield return currentPlayer.OnBeforeProcessDecision(this, state, ref _decision);
			if (_decision.type == BattleDecisionType.None || _decision.type == BattleDecisionType.Nop)
			{
				// None or Nop waits a frame and asks again without counting as ignored.
				yield return null;
				continue;
			}
			actionNumber++;
			bool done = false;
			// Process reports through the callback whether it carried the decision out; a failed
			// Verify leaves done false.
			yield return Process(_decision, ok => done = ok);
			// A carried-out decision resets the count; the third ignored one in a row ends the
			// loop.
			ignored = done ? 0 : ignored + 1;
			yield return TutorialPhase(BattleTutorialPhase.ActionEnd);
			if (CheckBattleEnd() != null)
				break;
		}
	}

	IEnumerator RunState(BattleStateBase state, bool newCreature)
	{
		var logic = state.Logic(newCreature);
		while (logic.MoveNext())
		{
			// States can yield immediate commands; anything else is passed up as a plain yield.
			var command = logic.Current as BattleImmediateCommand;
			if (command == null)
			{
				yield return logic.Current;
				continue;
			}
			yield return currentPlayer.OnBeforeProcessCommand(this, state, command);
			// Buying mana adds the runes at once and waits for their animation.
			if (command.type == BattleImmediateCommandType.BuyMana)
			{
				var animationSequence = AnimationSequence.Acquire();
				currentPlayer.AddRunes(command.amount, true, animationSequence);
				while (!animationSequence.CheckFinished())
					yield return null;
				animationSequence.Release();
			}
			// Every command is completed as done, after the player's hook.
			command.Complete(true);
		}
	}

	IEnumerator Process(BattleDecision value, System.Action<bool> done)
	{
		var stack = currentStack;
		switch (value.type)
		{
			case BattleDecisionType.Move:
				// An unverified decision leaves done unset, so Decide counts it as ignored.
				if (!value.Verify(this))
					break;
				MoveToTileState.instance.scene = this;
				yield return MoveToTileState.instance.Logic(false);
				// A move doesn't end the turn by itself.
				done(true);
				break;
			case BattleDecisionType.DefaultAction:
			case BattleDecisionType.SpecialAction:
			case BattleDecisionType.SpellAction:
				if (!value.Verify(this))
					break;
				// done is reported before the action runs.
				done(true);
				yield return PerformAction(value.GetAction(this), value.GetTarget(this));
				break;
			case BattleDecisionType.Activate:
				if (!value.Verify(this))
					break;
				done(true);
				yield return Animate(value.GetTarget(this).GetActivatable().Activate, stack);
				// Activating an object ends the turn.
				_turnOver = true;
				break;
			case BattleDecisionType.Wait:
				done(true);
				// Waiting a second time defends instead.
				if (stack.isWaiting)
					goto case BattleDecisionType.Defend;
				stack.isWaiting = true;
				break;
			case BattleDecisionType.Defend:
				done(true);
				// The defense effect goes onto the current stack with a count of 1.
				yield return Animate((a, s) => { AddEffect(defenseEffect, currentPlayer, s, 1, a); return null; }, stack);
				_turnOver = true;
				break;
			case BattleDecisionType.Skip:
				done(true);
				_turnOver = true;
				break;
			case BattleDecisionType.Kill:
				done(true);
				foreach (var target in _aliveCreatures.ToArray())
				{
					// killAll hits every enemy of the stack; otherwise only the stack in kill.
					if (killAll ? IsEnemy(stack, null, target, null) : target == kill)
						yield return Animate((a, s) => { s.TakeRawDamage(null, null, s.totalHitPoints, false, true, a, null); return null; }, target);
				}
				break;
			case BattleDecisionType.Exit:
				done(true);
				// Exit is a surrender and counts as a loss.
				yield return EndBattle(false, BattleWinMode.Surrender);
				break;
			case BattleDecisionType.CancelBattle:
			case BattleDecisionType.EndBattle:
				done(true);
				yield return EndBattle(false, BattleWinMode.CancelBattle);
				break;
		}
	}

	// An action of the current stack or a spell of its player; a melee target may strike back.
	IEnumerator PerformAction(ActionBase action, FieldTile tile)
	{
		var stack = currentStack;
		// The target is the creature on the tile before the action runs.
		var target = tile ? tile.creature : null;
		// Consume runs before the action, and its result decides whether the action ends the turn.
		bool endsTurn = action.Consume();
		yield return action.Logic(tile);

		// A strike back needs both stacks alive, an action that allows it and neither attribute
		// forbidding it.
		if (target && !target.isDead && action.owner && !action.owner.isDead && action.CanProvokeRetaliation(target)
		    && !action.owner.GetEffectiveAttributes().custom.Bool(CreatureAttributes.NoEnemyRetaliation)
		    && !target.GetEffectiveAttributes().custom.Bool(CreatureAttributes.CantRetaliate))
		{
			bool receive = true;
			var animationSequence = AnimationSequence.Acquire();
			if (action.owner.hasEffects)
			{
				foreach (var effect in action.owner.effects.ToArray())
					receive &= effect.ShouldReceiveRetaliation(target, animationSequence);
			}
			while (!animationSequence.CheckFinished())
				yield return null;
			animationSequence.Release();

			var strike = receive ? target.Retaliate(action.owner, true) : null;
			if (strike)
			{
				// Set only while the strike runs, so other code can tell a strike back apart.
				retaliation = strike;
				yield return strike.Logic(action.owner.tile);
				retaliation = null;
			}
		}
		// Forced moves and tile actions queued during the action and the strike run after both.
		yield return MovePendingStacks();
		yield return AnimatePendingTileActions();

		// While the stack lives, an extra action is spent instead of ending the turn.
		if (_extraActions > 0 && !stack.isDead)
			_extraActions--;
		else if (endsTurn)
		{
			_turnOver = true;
		}
	}

	IEnumerator Animate(System.Func<AnimationSequence, CreatureStack, IEnumerator> run, CreatureStack stack)
	{
		var animationSequence = AnimationSequence.Acquire();
		// run's coroutine goes first, then the sequence's animations are awaited.
		yield return run(animationSequence, stack);
		while (!animationSequence.CheckFinished())
			yield return null;
		animationSequence.Release();
	}

	// A win (true) or a loss (false) of the user's side once one side has no creatures left, else null.
	bool? CheckBattleEnd()
	{
		bool userAlive = false, enemyAlive = false;
		foreach (var player in _players)
		{
			// Players with no living stacks are skipped, and neutral ones never count.
			if (player.aliveArmy.Count == 0)
				continue;
			if (player.side == PlayerSide.Enemy)
				enemyAlive = true;
			else if (player.side != PlayerSide.Neutral)
				userAlive = true;
		}
		// No living enemies is checked first, so both sides gone counts as a win.
		if (!enemyAlive)
			return true;
		if (!userAlive)
			return false;
		return null;
	}

	IEnumerator EndBattle(bool win, BattleWinMode mode)
	{
		// Runs once; later calls return at once.
		if (_battleOver)
			yield break;
		_battleOver = true;
		battleTime = Time.time - _startTime;
		// On a loss the cpu player is the winner.
		var winner = win ? userPlayer : cpuPlayer;
		BattleResult.win = win;
		BattleResult.winMode = mode;
		foreach (var player in _players.ToArray())
			yield return player.OnBeforeWin(this, winner, mode);
		yield return RunScripts(win ? BattleSceneScript.Phase.Win : BattleSceneScript.Phase.Lose);
		yield return TutorialPhase(BattleTutorialPhase.BattleEnd);
		// The configuration fills the result first, ConfigureBattleResult scripts can change it,
		// and rewards are given from it after that.
		if (configuration != null)
			configuration.ConfigureBattleResult(this);
		yield return RunScripts(BattleSceneScript.Phase.ConfigureBattleResult);
		GiveRewards();
		foreach (var player in _players.ToArray())
			yield return player.OnWin(this, winner);
		if (configuration != null)
			configuration.BattleEnd(this, win);
		Player.current.onBattleEnd.Fire(this);
		// Saved before the end popup appears.
		SaveManager.current.Save(Player.current, true);

		// A popup a script set in BattleResult wins over the scene's own.
		var prototype = BattleResult.battleEndPopupPrototype ? BattleResult.battleEndPopupPrototype : battleEndPopupPrototype;
		if (prototype)
		{
			var popup = (BattleEndPopup)Popup.Spawn(prototype);
			popup.OK = Leave;
		}
	}

	void GiveRewards()
	{
		var player = Player.current;
		// Xp is clipped before it is given.
		BattleResult.xp = RecalculateBattleResultXP(BattleResult.xp);
		if (BattleResult.gold > 0)
			player.AddGold(BattleResult.gold);
		if (BattleResult.xp > 0)
			player.AddXP(BattleResult.xp);
		if (BattleResult.itemResources != null)
		{
			foreach (var itemResource in BattleResult.itemResources)
				player.AddItemResource(itemResource);
		}
	}

	// Xp the player can still take: none past the top level.
	public static int RecalculateBattleResultXP(int xp)
	{
		var player = Player.current;
		int top = Tables.Levels[Tables.Levels.Length - 1].XP;
		// Clamped between 0 and what is left to the last level: top 1000, player at 950 and xp 200
		// give 50; at or past the top it gives 0.
		return Mathf.Clamp(xp, 0, Mathf.Max(0, top - player.xp));
	}

	void Leave()
	{
		Loader.LoadLevel(string.IsNullOrEmpty(previousScene) ? "main" : previousScene);
	}

	IEnumerator TutorialPhase(BattleTutorialPhase phase)
	{
		if (tutorial == null)
			yield break;
		// Waits a frame at a time while the tutorial holds the phase.
		while (tutorial.ProcessPhase(this, phase))
			yield return null;
	}

	IEnumerator RunScripts(BattleSceneScript.Phase phase)
	{
		// Each script's Run for the phase runs to its end before the next one starts.
		return new ScriptRunner2<BattleSceneScript.Phase>(scripts, (s, p) => s.Run(p), phase);
	}

	// Runs a coroutine of each battle script in turn.
	public class ScriptRunner2<T> : IEnumerator
	{
		readonly BattleSceneScript[] _scripts;
		readonly System.Func<BattleSceneScript, T, IEnumerator> _run;
		readonly T _argument;
		/// <summary>
		/// -1 before the first MoveNext.
		/// </summary>
		int _index = -1;
		IEnumerator _current;

		public ScriptRunner2(BattleSceneScript[] scripts, System.Func<BattleSceneScript, T, IEnumerator> run, T argument)
		{
			_scripts = scripts;
			_run = run;
			_argument = argument;
		}

		public object Current
		{
			// The running script's Current, or null between scripts.
			get { return _current != null ? _current.Current : null; }
		}

		public bool MoveNext()
		{
			while (true)
			{
				// Keeps stepping the running script; once it ends, moves on to the next.
				if (_current != null && _current.MoveNext())
					return true;
				_current = null;
				if (_scripts == null || ++_index >= _scripts.Length)
					return false;
				// Missing or destroyed scripts, and scripts whose Run returns null, are passed
				// over, since a null _current moves straight on.
				if (_scripts[_index])
					_current = _run(_scripts[_index], _argument);
			}
		}

		public void Reset()
		{
			// Reset starts over from the first script.
			_index = -1;
			_current = null;
		}
	}
}
