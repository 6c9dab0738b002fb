/*
 * Drives a scripted tutorial through the battle's phase callbacks. The component's Logic iterator
 * is created on first use and yields BattleTutorialState steps. ProcessPhase and
 * ProcessDecisionPhase hand each phase to the current step; when a step reports done, they advance
 * the iterator and try the new step on the same phase. A step returning true, or a yielded null,
 * makes the call return true, while a step not yet done stays current and the call returns false.
 * When the iterator ends, a non-empty className is stored as true in the player's variables and
 * the iterator is disposed.
 */
using System.Collections.Generic;
using UnityEngine;
using BravelandOnline.Core;
using PPTech;

public class BattleTutorial
{
	private BattleTutorialLogic _logicComponent;

	public BattleTutorial(BattleTutorialLogic logic)
	{
		_logicComponent = logic;
	}

	private IEnumerator<BattleTutorialState> logic
	{
		get {
			if (!_logicStarted) {
				_logicStarted = true;
				_logic = _logicComponent.Logic();
			}
			return _logic;
		}
	}

	private IEnumerator<BattleTutorialState> _logic;
	private bool _logicStarted;
	private BattleTutorialState _state;

	#region States
	/// <summary>
	/// Defaults the target phase to TurnStart.
	/// </summary>
	public static BattleTutorialState SkipUntil(CreatureStack creatureStack)
	{
		return SkipUntil(creatureStack, BattleTutorialPhase.TurnStart);
	}

	public static BattleTutorialState SkipUntil(CreatureStack creatureStack, BattleTutorialPhase phase)
	{
		return new SkipUntilState { targetStack = creatureStack, targetPhase = phase };
	}

	public static BattleTutorialState SkipUntil(CreatureStack creatureStack, BattleTutorialDecisionPhase phase)
	{
		return new SkipUntilState { targetStack = creatureStack, targetDecisionPhase = phase };
	}

	public static BattleTutorialState WaitUntil(CreatureStack creatureStack, BattleTutorialPhase phase)
	{
		return new WaitUntilState { targetStack = creatureStack, targetPhase = phase };
	}

	public static BattleTutorialState WaitUntil(CreatureStack creatureStack, BattleTutorialDecisionPhase phase)
	{
		return new WaitUntilState { targetStack = creatureStack, targetDecisionPhase = phase };
	}

	public static BattleTutorialState Wait(float time)
	{
		return new WaitState { timeLeft = time };
	}

	public static BattleTutorialState Command(BattleDecision decision)
	{
		return new CommandState(decision);
	}

	public static BattleTutorialState WaitForUser(BattleDecisionType command, FieldTile target)
	{
		return WaitForUser(command, target, false);
	}

	public static BattleTutorialState WaitForUser(BattleDecisionType command, FieldTile target, bool releaseImmediately)
	{
		return new WaitForUserActionState { action = command, target = target, releaseImmediately = releaseImmediately };
	}

	public static BattleTutorialState WaitForUserSelect(BattleDecisionType type, ActionBase action)
	{
		return new WaitForUserSelectState { type = type, action = action };
	}

	/// <summary>
	/// Fast-forwards play: every TurnStart where another stack is current gets skipPhase. The step
	/// ends when the target phase arrives with the target stack current. It always returns false.
	/// When built with only a decision phase, ProcessPhase never finishes it.
	/// </summary>
	private class SkipUntilState : BattleTutorialState
	{
		public CreatureStack targetStack;
		public BattleTutorialPhase? targetPhase;
		public BattleTutorialDecisionPhase? targetDecisionPhase;

		public override bool ProcessPhase(BattleScene scene, BattleTutorialPhase phase, out bool done)
		{
			done = false;
			if (phase == BattleTutorialPhase.TurnStart && scene.currentStack != targetStack) {
				scene.skipPhase = true;
			}
			if (targetPhase != null && phase == targetPhase && scene.currentStack == targetStack) {
				done = true;
			}
			return false;
		}

		public override bool ProcessDecisionPhase(BattleScene scene, BattleTutorialDecisionPhase phase, ref BattlePlayerDecision decision, out bool done)
		{
			done = false;
			if (targetDecisionPhase != null && phase == targetDecisionPhase && scene.currentStack == targetStack) {
				done = true;
			}
			return false;
		}
	}

	/// <summary>
	/// Like SkipUntilState, but other stacks' turns play normally. It finishes only when the
	/// matching phase arrives with the target stack current.
	/// </summary>
	private class WaitUntilState : BattleTutorialState
	{
		public CreatureStack targetStack;
		public BattleTutorialPhase? targetPhase;
		public BattleTutorialDecisionPhase? targetDecisionPhase;

		public override bool ProcessPhase(BattleScene scene, BattleTutorialPhase phase, out bool done)
		{
			done = (targetPhase != null && phase == targetPhase && scene.currentStack == targetStack);
			return false;
		}

		public override bool ProcessDecisionPhase(BattleScene scene, BattleTutorialDecisionPhase phase, ref BattlePlayerDecision decision, out bool done)
		{
			done = (targetDecisionPhase != null && phase == targetDecisionPhase && scene.currentStack == targetStack);
			return false;
		}
	}

	/// <summary>
	/// Returns true on each call until the accumulated deltaTime uses up the time. For example,
	/// Wait(1) at 60 fps finishes around the 60th call. Time is only counted when phase calls
	/// arrive.
	/// </summary>
	private class WaitState : BattleTutorialState
	{
		public float timeLeft;

		public override bool ProcessPhase(BattleScene scene, BattleTutorialPhase phase, out bool done)
		{
			timeLeft -= Time.deltaTime;
			if (timeLeft <= 0) {
				done = true;
				return false;
			}
			done = false;
			return true;
		}

		public override bool ProcessDecisionPhase(BattleScene scene, BattleTutorialDecisionPhase phase, ref BattlePlayerDecision decision, out bool done)
		{
			timeLeft -= Time.deltaTime;
			if (timeLeft <= 0) {
				done = true;
				return false;
			}
			done = false;
			return true;
		}
	}

	/// <summary>
	/// Injects a scripted decision once. At Decide it sets the decision and skips the phase; at
	/// Decided, if not yet set, it replaces the chosen decision. The step ends at the first
	/// TurnStart after the decision was set.
	/// </summary>
	private class CommandState : BattleTutorialState
	{
		public BattleDecision command;

		bool _set;

		public CommandState(BattleDecision command)
		{
			this.command = command;
		}

		public override bool ProcessPhase(BattleScene scene, BattleTutorialPhase phase, out bool done)
		{
			if (phase == BattleTutorialPhase.TurnStart && _set) {
				done = true;
				return false;
			}
			if (phase == BattleTutorialPhase.Decide && !_set) {
				_set = true;
				scene.SetDecision(command);
				scene.skipPhase = true;
				done = false;
				return false;
			}
			if (phase == BattleTutorialPhase.Decided && !_set) {
				_set = true;
				scene.SetDecision(command);
				done = false;
				return false;
			}
			done = false;
			return false;
		}

		public override bool ProcessDecisionPhase(BattleScene scene, BattleTutorialDecisionPhase phase, ref BattlePlayerDecision decision, out bool done)
		{
			// At a selection start or end, the command is set once and the selection skipped, and
			// the next selection phase ends the step. Any other decision phase ends the step at
			// once, whether or not the command was set.
			if (phase == BattleTutorialDecisionPhase.SelectStart || phase == BattleTutorialDecisionPhase.SelectEnd) {
				if (!_set) {
					_set = true;
					scene.SetDecision(command);
					scene.skipPhase = true;
					done = false;
					return false;
				} else {
					done = true;
					return false;
				}
			}
			done = true;
			return false;
		}
	}

	/// <summary>
	/// Waits for the player to make a given decision type, optionally on a given tile. Wrong
	/// choices are cancelled, or reset to None at Decided. The step ends at ActionEnd after a
	/// matching decision, or at Decided itself when releaseImmediately is set.
	/// </summary>
	private class WaitForUserActionState : BattleTutorialState
	{
		public BattleDecisionType action;
		public FieldTile target;
		public bool releaseImmediately;

		bool _set;
		bool _switched;

		public override bool ProcessPhase(BattleScene scene, BattleTutorialPhase phase, out bool done)
		{
			_switched = true;
			if (phase == BattleTutorialPhase.ActionEnd && _set) {
				done = true;
				return false;
			}
			if (phase == BattleTutorialPhase.Decided) {
				// "target &&" uses Unity's object truth test, so the tile is only compared when
				// one was given. Here it is compared by index with scene.decision.target.
				if (scene.decision.type != action || target && target.index != scene.decision.target) {
					scene.SetDecision(BattleDecision.None);
					done = false;
					return false;
				} else {
					_set = true;
					done = releaseImmediately;
					return false;
				}
			}
			done = false;
			return false;
		}

		public override bool ProcessDecisionPhase(BattleScene scene, BattleTutorialDecisionPhase phase, ref BattlePlayerDecision decision, out bool done)
		{
			if (phase == BattleTutorialDecisionPhase.SpecialPopupStart) {
				scene.skipPhase = true;
			}
			// Every call sets _switched, so a SelectSwitch is let through only when it is the
			// first call this step receives.
			if (phase == BattleTutorialDecisionPhase.SelectSwitch && _switched) {
				decision.cancel = true;
			}
			if (phase == BattleTutorialDecisionPhase.SelectEnd) {
				if (decision.type != action || target && target != decision.target) {
					decision.cancel = true;
				}
			}
			_switched = true;
			done = false;
			return false;
		}
	}

	/// <summary>
	/// Waits for the player to pick a given decision type and action; only decision phases matter.
	/// At SelectEnd or SelectSwitch, a match ends the step and anything else is cancelled. Special
	/// popups are skipped unless the awaited type is SpellAction.
	/// </summary>
	private class WaitForUserSelectState : BattleTutorialState
	{
		public BattleDecisionType type;
		public ActionBase action;

		public override bool ProcessPhase(BattleScene scene, BattleTutorialPhase phase, out bool done)
		{
			done = false;
			return false;
		}

		public override bool ProcessDecisionPhase(BattleScene scene, BattleTutorialDecisionPhase phase, ref BattlePlayerDecision decision, out bool done)
		{
			if (phase == BattleTutorialDecisionPhase.SpecialPopupStart && type != BattleDecisionType.SpellAction) {
				scene.skipPhase = true;
			}
			if (phase == BattleTutorialDecisionPhase.SelectEnd || phase == BattleTutorialDecisionPhase.SelectSwitch) {
				if (decision.type == type && decision.action == action) {
					done = true;
					return false;
				} else {
					decision.cancel = true;
				}
			}
			done = false;
			return false;
		}
	}
	#endregion

	public bool ProcessPhase(BattleScene scene, BattleTutorialPhase phase)
	{
		// The current step sees the phase first. If it finished, control falls through to pull the
		// next step for this same phase.
		if (_state != null) {
			bool done;
			if (_state.ProcessPhase(scene, phase, out done)) {
				return true;
			} else if (done == false) {
				return false;
			} else {
				_state = null;
			}
		}
		// Reading the property starts Logic on first access. After the tutorial ends it returns
		// null, so later phases return false untouched.
		if (logic == null) {
			return false;
		}
		// Each new step is tried on the current phase right away, so several steps that finish at
		// once can all complete within one call.
		while (_logic.MoveNext()) {
			if (_logic.Current == null) {
				return true;
			}
			_state = _logic.Current;
			bool done;
			if (_state.ProcessPhase(scene, phase, out done)) {
				return true;
			} else if (done == false) {
				return false;
			} else {
				_state = null;
			}
		}
		// Iterator exhausted: record completion in the player's variables under className, then
		// drop the iterator.
		if (!string.IsNullOrEmpty(_logicComponent.className)) {
			Player.current.variables[_logicComponent.className] = true;
		}
		_logic.Dispose();
		_logic = null;
		return false;
	}

	/// <summary>
	/// Same stepping as ProcessPhase. The decision is passed by reference so steps can inspect it
	/// or set cancel.
	/// </summary>
	public bool ProcessDecisionPhase(BattleScene scene, BattleTutorialDecisionPhase phase, ref BattlePlayerDecision decision)
	{
		if (_state != null) {
			bool done;
			if (_state.ProcessDecisionPhase(scene, phase, ref decision, out done)) {
				return true;
			} else if (done == false) {
				return false;
			} else {
				_state = null;
			}
		}
		if (logic == null) {
			return false;
		}
		while (_logic.MoveNext()) {
			if (_logic.Current == null) {
				return true;
			}
			_state = _logic.Current;
			bool done;
			if (_state.ProcessDecisionPhase(scene, phase, ref decision, out done)) {
				return true;
			} else if (done == false) {
				return false;
			} else {
				_state = null;
			}
		}
		if (!string.IsNullOrEmpty(_logicComponent.className)) {
			Player.current.variables[_logicComponent.className] = true;
		}
		_logic.Dispose();
		_logic = null;
		return false;
	}
}
