/*
 * Runs the battle phase in which the local player picks an action for the current creature stack,
 * as a coroutine driven by the battle scene. Logic loops over UILogic passes. Each pass sets up
 * buttons, tile accents and action targets, then polls UI buttons, board touches and queued
 * immediate commands every frame until something ends it. A pass ends either with _decision set,
 * which Logic commits through scene.SetDecision, or with only _targetDecision changed, which makes
 * Logic start a new pass for that action. A turn timer can force Defend, a tutorial may veto or
 * redirect choices, and a move-then-act choice is split into a Move now plus a stored decision
 * replayed later; BuildPerimeter separately draws a dotted outline at a given hex range.
 */
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using UnityEngine;
using PPTech;
using RalteNex;

public class WaitingForPlayerActionState : BattleStateBase {
    /// <summary>
    /// Single shared instance; all per-turn state lives in its fields, so Logic and UILogic reset
    /// that state at their start rather than relying on a fresh object.
    /// </summary>
    public static readonly WaitingForPlayerActionState instance = new WaitingForPlayerActionState();
    /// <summary>
    /// Seconds a touch on a stack's help button must be held before the full unit info popup opens;
    /// counted down with Time.deltaTime in ProcessUnitInfoTouch.
    /// </summary>
    private const float TouchHoldTime = 0.5f;
    /// <summary>
    /// Board touch retained from Begin until End or Cancel; touchedTile is the tile under it at
    /// Begin, and a tap only acts if it ends on that same tile.
    /// </summary>
    PPTouchInfo touch;
    FieldTile touchedTile;
    FieldTile hoverTile;
    /// <summary>
    /// True only when the current action is the creature's default action; gates Move and Activate
    /// handling in TouchTile and obstacle accents in SetAccents.
    /// </summary>
    bool _allowMovement;
    /// <summary>
    /// Set when the current action is an ActionMelee; lets TouchTile move toward an out-of-reach
    /// target and store the attack, and keeps move accents visible for a non-default melee action.
    /// </summary>
    bool _meleeAction;
    /// <summary>
    /// While this popup still exists (Unity object truthiness), UILogic skips all input processing
    /// each frame.
    /// </summary>
    PopupBase _waitForPopup;
    bool _finish;
    bool _openPlayerSpecial;
    /// <summary>
    /// What is currently displayed; RefreshBars keeps it equal to _showBarsByTap OR _showBarsEye
    /// and only calls the scene when it changes.
    /// </summary>
    bool _showBars;
    bool _showBarsByTap;
    bool _showBarsEye;
    bool _forceCancelBattle;
    /// <summary>
    /// One hex edge of the outline: the side of tile facing direction (0 to 5, set to -1 once
    /// drawn), linked to neighbouring edges by indices into _perimeterUtility, with -1 meaning no
    /// link.
    /// </summary>
    struct PerimeterSegment {
        public IntVector2 tile;
        public int direction;
        public int prev;
        public int next;
    }
    /// <summary>
    /// Segment pool kept between calls and grown by 10 when full; _perimeterCount is the number of
    /// used entries and is reset to 0 after drawing.
    /// </summary>
    PerimeterSegment[] _perimeterUtility;
    int _perimeterCount;
    GameObject _perimeter;
    /// <summary>
    /// Records that StartWaitingState was called in this pass, so FinishLogic calls
    /// FinishWaitingState only to match it.
    /// </summary>
    bool _firedWaitState;
    /// <summary>
    /// Final choice of the pass; None means the player only switched action or nothing was decided.
    /// </summary>
    BattleDecision _decision;
    /// <summary>
    /// Second half of a move-then-act choice; _storedMovePoint is where the stack must stand for it
    /// to be replayed.
    /// </summary>
    BattleDecision _storedDecision;
    IntVector2 _storedMovePoint;
    /// <summary>
    /// Action selected for the next UILogic pass; _currentDecision is the one the running pass was
    /// built for.
    /// </summary>
    BattlePlayerDecision _targetDecision;
    BattlePlayerDecision _currentDecision;
    /// <summary>
    /// Makes the tutorial SelectStart phase run once per Logic call rather than once per pass.
    /// </summary>
    bool _tutorialStarted;
    public bool isAutoDefense = false;

	public BattlePlayerDecision currentDecision {
		get { return _currentDecision; }
	}
	/// <summary>
	/// Commands from RunCommand are yielded out of UILogic so the coroutine's runner handles them;
	/// drained every frame and once more before the pass finishes.
	/// </summary>
	Queue<BattleImmediateCommand> _pendingCommands = new Queue<BattleImmediateCommand>();

    /// <summary>
    /// Each loop pass runs one UILogic pass, forwarding its yields. A set _decision is committed
    /// and ends the phase; with none, the action map is recalculated and the loop starts another
    /// pass with the current _targetDecision.
    /// </summary>
    public override IEnumerator Logic(bool newCreature) {
        // A new creature drops any stored follow-up; for the same creature, a stored move-then-act
        // decision can fire at the start of the next UILogic pass.
        if (newCreature)
            _storedDecision = default(BattleDecision);
        _pendingCommands.Clear();
        _decision = BattleDecision.None;
        _targetDecision = new BattlePlayerDecision(BattleDecisionType.DefaultAction, scene.currentStack.creature.GetDefaultAction());
        _tutorialStarted = false;
        while (true) {
            // A tutorial phase can write a None decision back by ref; fall back to the default
            // action so the pass always has an action.
            if (_targetDecision.type == BattleDecisionType.None)
                _targetDecision = new BattlePlayerDecision(BattleDecisionType.DefaultAction, scene.currentStack.creature.GetDefaultAction());
            scene.battleSceneTimer.Tick();
            var ui = UILogic();
            while (ui.MoveNext()) {
                // Timer expiry is checked before each forwarded UI yield; it forces Defend and
                // abandons the UI coroutine, so FinishLogic is called here because UILogic will
                // never reach its own call.
                if (scene.battleSceneTimer.isOver) {
                    scene.SetDecision(BattleDecision.Defend);
                    scene.battleSceneTimer.StopTick();
                    // Post-increment compares the old value: after timeouts counted 0, 1, 2, the
                    // fourth timeout in a row sees 3 and sets isAutoDefense. The count goes back
                    // to 0 whenever a pass ends before the timer.
                    if (scene.battleSceneTimer.defenseCount++ == 3) {
                        isAutoDefense = true;
                    }
                    FinishLogic();
                    yield break;
                }
                yield return ui.Current;
            }
            scene.battleSceneTimer.StopTick();
            scene.battleSceneTimer.defenseCount = 0;
            if (_decision.type != BattleDecisionType.None) {
                if (scene.tutorial != null) {
                    // Resolves the decision into action and target objects so the tutorial can
                    // inspect and edit them by ref.
                    BattlePlayerDecision tutorialDecision = new BattlePlayerDecision {
                        type = _decision.type,
                        action = _decision.GetAction(scene),
                        target = _decision.GetTarget(scene)
                    };
                    while (scene.tutorial.ProcessDecisionPhase(scene, BattleTutorialDecisionPhase.SelectEnd, ref tutorialDecision))
                        yield return null;
                    // Any cancel or any difference in type, action or target rejects the choice;
                    // the action that was active is restored and the next pass shows it again.
                    if (tutorialDecision.cancel || tutorialDecision.type != _decision.type || tutorialDecision.action != _decision.GetAction(scene) || tutorialDecision.target != _decision.GetTarget(scene)) {
                        _targetDecision = _currentDecision;
                        _decision = BattleDecision.None;
                        continue;
                    }
                }
                scene.SetDecision(_decision);
                break;
            } else {
                // No decision means the player switched action or a tap decided nothing; the
                // action map is rebuilt before the next pass reads it for accents and targets.
                scene.RecalculateActionMap();
            }
        }
    }

    public void RunCommand(BattleImmediateCommand command) {
        _pendingCommands.Enqueue(command);
    }

    /// <summary>
    /// One selection pass for _currentDecision: prepares buttons and the board, then polls input
    /// each frame until _finish is set, and always ends with FinishLogic.
    /// </summary>
    IEnumerator UILogic() {
        _firedWaitState = false;
        _currentDecision = _targetDecision;
        // A stored follow-up fires only if the stack stands exactly on the point the earlier Move
        // aimed at; if it stopped elsewhere, the follow-up is dropped and normal input runs.
        if (_storedDecision.type != BattleDecisionType.None) {
            if (scene.currentStack.tile.index == _storedMovePoint) {
                _decision = _storedDecision;
                _storedDecision = default(BattleDecision);
                yield break;
            } else {
                _storedDecision = default(BattleDecision);
            }
        }
        {
            // SetButtons may return a refresh instruction from the special buttons to wait on
            // before the board is set up.
            YieldInstruction waitButtons = SetButtons();
            if (waitButtons != null)
                yield return waitButtons;
        }
        scene.RealignStacks();
        hoverTile = null;
        _allowMovement = _currentDecision.action == scene.currentStack.creature.GetDefaultAction();
        _meleeAction = _currentDecision.action && _currentDecision.action is ActionMelee;
        // SetAccents must run first: SetActionTargets starts from each tile's accent, overrides it
        // for targetable tiles and marks them Action in scene.map, which TouchTile later reads.
        SetAccents();
        SetActionTargets();
        if (_currentDecision.action)
            _currentDecision.action.StartWaitingState(this);
        _firedWaitState = true;
        scene.ShowIndication();
        _waitForPopup = null;
        _finish = false;
        scene.killAll = false;
        scene.kill = null;
        // Clear any info-touch hold left over from a previous pass.
        if (_infoTouch != null)
            _infoTouch.Release();
        _infoTouch = null;
        _infoTouchStack = null;
        _infoTouchTimeLeft = 0f;
        _showBarsEye = scene.ui.eyeButton.isSelected;
        RefreshBars();
        // If the tutorial changes the type or action during SelectStart, this pass ends with no
        // decision and Logic restarts with the tutorial's choice.
        if (scene.tutorial != null && !_tutorialStarted) {
            _tutorialStarted = true;
            while (scene.tutorial.ProcessDecisionPhase(scene, BattleTutorialDecisionPhase.SelectStart, ref _targetDecision))
                yield return null;
            // Cancel and target are cleared because only the type and action chosen here carry
            // into later passes.
            _targetDecision.cancel = false;
            _targetDecision.target = null;
            if (_targetDecision.type != _currentDecision.type || _targetDecision.action != _currentDecision.action) {
                FinishLogic();
                yield break;
            }
        }
        // Each frame: forward pending commands, then, unless a popup is open, handle buttons, the
        // special menu, board taps and the help-button hold, in that order; any step that returns
        // true ends the pass.
        while (!_finish) {
            yield return null;
            while (_pendingCommands.Count > 0)
                yield return _pendingCommands.Dequeue();
            if (_waitForPopup) {
                // skip
            } else {
                if (_finish)
                    break;
                _openPlayerSpecial = false;
                if (ProcessUI()) {
                    _finish = true;
                    break;
                }
                // Set by OnRageTap this frame: the rage button's handler is tried first, then the
                // current player's, and the first non-null coroutine is run to completion with its
                // yields forwarded.
                if (_openPlayerSpecial) {
                    var specialButton = scene.ui.rageButton.ProcessSpecialButton(this);
                    if (specialButton == null)
                        specialButton = scene.currentPlayer.ProcessSpecialButton(this);
                    if (specialButton != null) {
                        while (specialButton.MoveNext())
                            yield return specialButton.Current;
                    }

                }
                if (ProcessTouch()) {
                    _finish = true;
                    break;
                }
                CreatureMetadata metadataHover = null;
                CreatureMetadata metadataTouch = null;

                // Must follow ProcessTouch, which retains the beginning touch it reads. It returns
                // metadata only on the frame a help-button hold completes; the popup then blocks
                // this loop until it is gone.
                metadataTouch = ProcessUnitInfoTouch();
                if (metadataHover || metadataTouch)
                {
                    var popup = scene.ShowUnitInfoFull(metadataHover ? metadataHover : metadataTouch);
                    while (popup)
                        yield return null;
                }

            }
        }
        // Commands queued during the last frame are still handed out before the pass ends.
        while (_pendingCommands.Count > 0)
            yield return _pendingCommands.Dequeue();
        // When the action is switched under a tutorial, SelectSwitch may redirect it; a cancel
        // keeps the current action for the next pass.
        if (_decision.type == BattleDecisionType.None && scene.tutorial != null) {
            while (scene.tutorial.ProcessDecisionPhase(scene, BattleTutorialDecisionPhase.SelectSwitch, ref _targetDecision))
                yield return null;
            if (_targetDecision.cancel)
                _targetDecision = _currentDecision;
        }
        FinishLogic();
    }

    public void Wait(PopupBase popup) {
        _waitForPopup = popup;
    }

    /// <summary>
    /// Ends the pass in every case. A spell without targeting becomes the final decision at once;
    /// one needing a target becomes the next _targetDecision, so Logic runs a pass where its tiles
    /// are picked. A null spell leaves both unchanged, so the current action is shown again.
    /// </summary>
    public void OnPlayerSpellSelect(Spell spell) {
        _finish = true;
        if (!spell)
            return;
        spell.UpdateState();
        if (!spell.RequiresTargeting()) {
            _decision = BattleDecision.SpellAction(spell.className);
        } else {
            _targetDecision = new BattlePlayerDecision(BattleDecisionType.SpellAction, spell);
        }

        _finish = true;
    }

    /// <summary>
    /// Picked up at the start of the next ProcessUI call, which turns it into a Lose decision.
    /// </summary>
    public void ForceCancelBattle(){
        _forceCancelBattle = true;
    }

    /// <summary>
    /// The rage button shows selected while a spell is the current action. Each special button
    /// whose action fired and is not yet selected becomes selected, all others are unselected, and
    /// only the instruction from the last button's Refresh is returned.
    /// </summary>
    YieldInstruction SetButtons() {
        if (_currentDecision.type == BattleDecisionType.SpellAction) {
            scene.ui.rageButton.Select();
        } else {
            scene.ui.rageButton.Unselect();
        }
        YieldInstruction yi = null;
        for (int i = 0; i < scene.ui.specialButton.Length; i++) {
            if (((PPButtonBase)scene.ui.specialButton[i]).fireAction && !scene.ui.specialButton[i].isSelected) {
                scene.ui.specialButton[i].isSelected = true;
                scene.ui.specialButton[i].Refresh(out yi);
            } else {
                scene.ui.specialButton[i].isSelected = false;
                scene.ui.specialButton[i].Refresh(out yi);
            }
        }
        return yi;
    }
    /// <summary>
    /// Touch held for the unit info popup, the stack whose help button it began on (null when it
    /// began on a plain tile), and the hold time left.
    /// </summary>
    [NonSerialized]
    PPTouchInfo _infoTouch;
    [NonSerialized]
    CreatureStack _infoTouchStack;
    [NonSerialized]
    float _infoTouchTimeLeft;

    /// <summary>
    /// Once the info touch has been held TouchHoldTime seconds, it tries to take the touch
    /// exclusively and, if it is still over the same stack's help button, returns that creature's
    /// metadata. The countdown ends at zero, so a touch returns metadata at most once. A touch on a
    /// visible tile with no help button is also retained but never returns metadata, because
    /// _infoTouchStack stays null.
    /// </summary>
    CreatureMetadata ProcessUnitInfoTouch() {
        if (_infoTouch != null) {
            if (_infoTouch.State == PPTouchState.End || _infoTouch.State == PPTouchState.Cancel) {
                _infoTouch.Release();
                _infoTouch = null;
                _infoTouchStack = null;
            } else if (_infoTouchTimeLeft > 0f) {
                _infoTouchTimeLeft -= Time.deltaTime;
                if (_infoTouchTimeLeft <= 0f && _infoTouch.UpgradeToExclusive() && _infoTouchStack && _infoTouchStack.indication.helpButton.CheckPosition(_infoTouch.Position)) {
                    return _infoTouchStack.creature.metadata;
                }
            }
        }
        if (_infoTouch == null && touch != null && touch.State == PPTouchState.Begin) {
            List<CreatureStack> stacks = scene.aliveCreatures;
            // Scanned from last to first, so where help buttons overlap the later stack in
            // aliveCreatures wins.
            for (int i = stacks.Count - 1; i >= 0; i--) {
                CreatureStack stack = stacks[i];
                if (stack.indication.helpButton.CheckPosition(touch.Position)) {
                    _infoTouch = touch.Retain();
                    _infoTouchStack = stack;
                    _infoTouchTimeLeft = TouchHoldTime;
                    break;
                }
            }
            if (_infoTouchStack == null) {
                FieldTile tile = scene.field.GetTileAtPosition(touch.Position);
                if (tile != null && !tile.isHidden) {
                    _infoTouch = touch.Retain();
                    _infoTouchTimeLeft = TouchHoldTime;
                }
            }
        }
        return null;
    }

    bool OnSpecialSelectTap(int index) {
        CreatureAction action = scene.ui.specialButton[index].action;
        // An unavailable action keeps the current selection and shows its availability text in a
        // popup, when it has one, which pauses input until closed.
        if (action && !action.IsAvailable()) {
            if (action.HasAvailabilityDescription()) {
                AlertPopup popup;
                popup = AlertPopup.Create(20f, scene.ui.specialButton[index].action.GetAvailabilityDescription());
                popup.gameObject.SetActive(true);
                _waitForPopup = popup;
            }
            return false;
        }
        if (action == null)
            return false;
        
        // The special action becomes the next target and the true return ends the pass, so Logic
        // rebuilds the board for it.
        _targetDecision = new BattlePlayerDecision(BattleDecisionType.SpecialAction, scene.ui.specialButton[index].action);
        return true;
    }

    /// <summary>
    /// Unselecting a special button goes back to the creature's default action and ends the pass.
    /// </summary>
    bool OnSpecialSelectUntap() {
        _targetDecision = new BattlePlayerDecision(BattleDecisionType.DefaultAction, scene.currentStack.creature.GetDefaultAction());
        return true;
    }

    void OnEscapeTap() {
	    var allowEscape = true;
        // The current player may veto the default prompt by clearing allowEscape, optionally
        // returning its own popup to wait on; otherwise the standard confirmation is shown.
        var popup = scene.currentPlayer.OnEscapePrompt(this, ref allowEscape);
        if (!allowEscape && popup) {
            _waitForPopup = popup;
        }
        if (allowEscape) {
            OnEscapeDefault();
        }
    }
    public void OnEscapeDefault() {
        var popup = PromptPopup.Create(20f, Localization.GetMessage("Popups.EscapeBattlePrompt"));
        // Only a "yes" result sets Exit and ends the pass; any other result leaves input running.
        popup.onResult = p => OnEscapeResult(p.currentEvent == "yes");
        _waitForPopup = popup;
    }
    public void OnEscapeResult(bool success) {
        if (success) {
            _decision = BattleDecision.Exit;
            _finish = true;
        }
    }

    bool IsRageSelected() {
        return _targetDecision.type == BattleDecisionType.SpellAction;
    }

    bool OnRageTap() {
        // Tapping rage while a spell is selected returns to the default action and ends the pass;
        // otherwise it only asks UILogic to open the special menu later in this frame.
        if (IsRageSelected()) {
            _targetDecision = new BattlePlayerDecision(BattleDecisionType.DefaultAction, scene.currentStack.creature.GetDefaultAction());
            return true;
        } else {
            _openPlayerSpecial = true;
            return false;
        }
    }

    /// <summary>
    /// Moves the hover border and damage preview from the old tile to the new one; the old
    /// creature's indicator is deactivated.
    /// </summary>
    void SetHover(FieldTile newTile) {
        if (hoverTile == newTile)
            return;
        if (hoverTile != null) {
            hoverTile.border = FieldTileBorder.None;
            CreatureStack creature = hoverTile.creature;
            if (creature) {
                CreatureDamageIndicator damageIndicator;
                damageIndicator = creature.indication.damageIndicator;
                if (damageIndicator.isRequired)
                    damageIndicator.Activate(false);
            }
        }
        hoverTile = newTile;
        // With scene.disableHover the old highlight is still cleared and hoverTile still records
        // the new tile, but nothing new is highlighted.
        if (hoverTile != null && !scene.disableHover) {
            hoverTile.border = FieldTileBorder.Hover;
            CreatureStack creature = hoverTile.creature;
            if (creature) {
                CreatureDamageIndicator damageIndicator;
                damageIndicator = creature.indication.damageIndicator;
                if (damageIndicator.isRequired) {
                    // An indicator already filled by SetActionTargets is reused; otherwise a
                    // damage hint is tried first, and a heal hint only when no damage hint could
                    // be set.
                    if (!damageIndicator.isSet && !SetDamageHint(hoverTile))
                        SetHealHint(hoverTile);
                    damageIndicator.Activate(true);
                }
            }
        }
    }

    /// <summary>
    /// Undoes what UILogic set up; called at the end of UILogic, by Logic on timeout, and after a
    /// tutorial redirect. FinishWaitingState is called only when StartWaitingState ran in this
    /// pass.
    /// </summary>
    void FinishLogic() {
        if (scene.ui._externalCoroutine != null)
            scene.ui.StopHelpLogic();
        if (_infoTouch != null)
            _infoTouch.Release();
        _infoTouch = null;
        _infoTouchStack = null;
        _infoTouchTimeLeft = 0f;
        if (_firedWaitState && _currentDecision.action)
            _currentDecision.action.FinishWaitingState(this);
        SetHover(null);
        scene.HideIndication();
        scene.HideBars();
        scene.ClearDamageBars();
        // HideBars was called directly, so the flag is reset to match; otherwise RefreshBars would
        // skip showing the bars again next pass.
        _showBars = false;
        if (_perimeter) {
            UnityEngine.Object.Destroy(_perimeter);
            _perimeter = null;
        }
    }

    /// <summary>
    /// Polls buttons in priority order and returns true when the pass should end, with _decision
    /// set or a new _targetDecision. A forced cancel wins over everything, escape only opens a
    /// prompt, and the eye and speed toggles persist to PlayerPrefs without ending the pass.
    /// </summary>
    bool ProcessUI() {
        PPInputManager manager = PPInputManager.current;
        PPInputLayer groundLayer = manager.groundLayer;
        if (_forceCancelBattle)
        {
            _decision = BattleDecision.Lose;
            return true;
        }
        if (scene.ui.exitButton.fireAction) {
            OnEscapeTap();
            return false;
        }
        if (((PPButtonBase)scene.ui.eyeButton).fireAction) {
            scene.ui.eyeButton.isSelected = _showBarsEye = !scene.ui.eyeButton.isSelected;
            PlayerPrefs.SetInt("EyeModeActive", _showBarsEye ? 1 : 0);
            RefreshBars();
        }
        if (((PPButtonBase)scene.ui.speedButton).fireAction) {
            scene.ui.speedButton.isSelected = !scene.ui.speedButton.isSelected;
            PlayerPrefs.SetInt("SpeedModeActive", scene.ui.speedButton.isSelected ? 1 : 0);
        }
        //AI
        if (scene.aiBattleActivated){
            // In AI battle mode every pass ends with Nop once the toggles above are handled,
            // before any player choice is read.
            _decision = BattleDecision.Nop;
            return true;
        }
        //技能按钮
        for (int i = 0; i < scene.ui.specialButton.Length; i++) {
            bool hit;
            hit = scene.ui.specialButton[i].fireSelect;
            if (hit)
                return OnSpecialSelectTap(i);
            hit = scene.ui.specialButton[i].fireUnselect;
            if (hit)
                return OnSpecialSelectUntap();
        }
        //Wait按钮
        if (scene.ui.waitButton.fireAction) {
            _decision = BattleDecision.Wait;
            return true;
        }
        //Defense按钮
        if (scene.ui.defenseButton.fireAction) {
            _decision = BattleDecision.Defend;
            return true;
        }
        //怒气按钮
        if(((PPButtonBase)scene.ui.rageButton).fireAction) {
            return OnRageTap();
        }
        return false;
    }

    /// <summary>
    /// A touch is retained at Begin with the tile under it; at End it acts through TouchTile only
    /// if it ends on that same tile. A touch that begins off the board or on a hidden tile shows
    /// the bars while held, and its End or Cancel hides them again. Returns true when TouchTile
    /// ended the pass.
    /// </summary>
    bool ProcessTouch() {
        if (touch != null ) {
            if (touch.State == PPTouchState.Cancel) {
                if(touchedTile == null || touchedTile.isHidden)
                {
                    _showBarsByTap = false;
                    RefreshBars();
                }
                // Releasing and clearing here lets the scan below pick up a new beginning touch in
                // this same call.
                touch.Release();
                touch = null;
                touchedTile = null;
            }else if(touch.State == PPTouchState.End) {//但触摸按钮释放时，进行触摸判断
                bool exit=false;
                FieldTile tile = scene.field.GetTileAtPosition(touch.Position);
                if(touchedTile == null|| touchedTile.isHidden)
                {
                    _showBarsByTap = false;
                    RefreshBars();
                }else if (touchedTile == tile)
                {
                    TouchTile(ref exit, tile);
                }
                touch.Release();
                touch = null;
                touchedTile = null;
                if (exit)
                    return true;
            }
            
        }
        //遍历最新的输入触摸，当接受到触摸时，将touchedTile赋值，并获取位置信息，以供后面使用
        if (touch == null) {
            ReadOnlyCollection<PPTouchInfo> tt = scene.touchLayer.Touches;
            // Scans newest first and takes at most one beginning touch per frame.
            for (int i = tt.Count - 1; i >= 0; i--) {
                PPTouchInfo touch = tt[i];
                if (touch.State != PPTouchState.Begin)
                    continue;
                FieldTile tile = scene.field.GetTileAtPosition(touch.Position);
                touchedTile = tile;
                this.touch = touch.Retain();
                if(!tile|| tile.isHidden)
                {
                    _showBarsByTap = true;
                    RefreshBars();
                }
                break;
            }
        }
        return false;
    }
    void RefreshBars() {
        // Example: the eye toggle off and a tap held off the board gives true; once the tap ends
        // both are false and the bars are hidden.
        bool newValue = _showBarsByTap || _showBarsEye;
        if (newValue == _showBars)
            return;
        _showBars = newValue;
        if (newValue)
            scene.ShowBars();
        else
            scene.HideBars();
    }
    /// <summary>
    /// Interprets a completed tap on tile. The current action sees every tap first; then movement,
    /// activation and action targeting are checked in turn, and exit tells ProcessTouch to end the
    /// pass.
    /// </summary>
    void TouchTile(ref bool exit, FieldTile tile) {
        BattleTileType tileType = scene.map[tile.tileX, tile.tileY].type;//判断触摸的单位格子类型
        BattlePlayerDecision decision = _currentDecision;
        if (decision.action)
            decision.action.ProcessTouch(tile);
        if (_allowMovement) {//判断是否允许移动进行不同的操作
            // With movement allowed, any move-type tile becomes a direct Move decision.
            if (tileType == BattleTileType.Move || tileType == BattleTileType.MoveLast || tileType == BattleTileType.MoveActivate) {
                _decision = BattleDecision.Move(tile.index);
                exit = true;
            } else if (tileType == BattleTileType.Activate) {
                IntVector2 newPoint;
                int dist = scene.GetDistance(scene.currentStack.tile.index, tile.index, out newPoint, scene.currentStack);
                // A distant Activate tile becomes a Move to the point GetDistance returns,
                // provided that point is a Move tile, plus an Activate stored for when the stack
                // stands there; distance 0 or 1 activates at once, and a negative distance does
                // nothing.
                if (dist > 1) {
                    BattleTileType type = scene.map[newPoint.x, newPoint.y].type;
                    if (type == BattleTileType.Move) {
                        _decision = BattleDecision.Move(newPoint);
                        _storedDecision = BattleDecision.Activate(tile.index);
                        _storedMovePoint = newPoint;
                        exit = true;
                    }
                } else if (dist >= 0) {
                    _decision = BattleDecision.Activate(tile.index);
                    exit = true;
                }
            }
        }
        // Tiles marked Action by SetActionTargets are tried with the current action, which is
        // refreshed and must be available.
        if (tileType == BattleTileType.Action) {
            if (decision.action) {
                decision.action.UpdateState();
                if (decision.action.IsAvailable()) {
                    if (decision.action.CanTarget(tile, false)) {
                        _decision = MakeActionDecision(decision.type, decision.action, tile);
                        exit = true;
                    } else {
                        FieldTile point;
                        // When the tile can't be targeted from here, distance 0 still acts. For a
                        // melee action, GetDistanceToAct returning 3 with 4 action points passes 3
                        // < 4, so the stack moves to the returned point and the attack is stored.
                        int dist = decision.action.GetDistanceToAct(tile, out point);
                        if (dist == 0) {
                            _decision = MakeActionDecision(decision.type, decision.action, tile);
                            exit = true;
                        } else if (_meleeAction && dist < scene.currentStack.GetActionPoints()) {
                            _decision = BattleDecision.Move(point.index);
                            _storedDecision = MakeActionDecision(decision.type, decision.action, tile);
                            _storedMovePoint = point.index;
                            exit = true;
                        }
                    }
                }
            }
            // Set for every Action tile, even when nothing was decided; Logic then recalculates
            // the action map and starts a new pass with the same action.
            exit = true;
        }
    }

    /// <summary>
    /// Encodes the chosen action and tile into a BattleDecision. Unknown decision types give None.
    /// </summary>
    BattleDecision MakeActionDecision(BattleDecisionType type, ActionBase action, FieldTile tile) {
        switch (type) {
            case BattleDecisionType.DefaultAction:
                return BattleDecision.DefaultAction(tile.index);
            case BattleDecisionType.SpecialAction:
                CreatureAction[] specialActions = scene.currentStack.creature.specialActions;
                // A special action is encoded by its index in the creature's specialActions; if it
                // is not found there, a default-action decision on the tile is returned instead.
                if (specialActions != null) {
                    for (int i = 0; i < specialActions.Length; i++) {
                        if (specialActions[i] && specialActions[i] == action) {
                            return BattleDecision.SpecialAction(i, tile.index);
                        }
                    }
                }
                return BattleDecision.DefaultAction(tile.index);
            case BattleDecisionType.SpellAction:
                // Spells are encoded by class name, with the tile index only when a tile is given.
                return BattleDecision.SpellAction(action.className, tile != null ? (IntVector2?)tile.index : null);
        }
        return BattleDecision.None;
    }

    /// <summary>
    /// Updates the hover highlight from the touch layer's hover pointer, only while no board touch
    /// is held; Move-state reports are ignored, and End or Cancel clears the hover.
    /// </summary>
    void ProcessHover() {
        if (touch != null)
            return;
        PPTouchInfo hover = scene.touchLayer.Hover;
        if (hover != null && hover.State != PPTouchState.Move) {
            if (hover.State == PPTouchState.Cancel || hover.State == PPTouchState.End) {
                SetHover(null);
                return;
            }
            FieldTile hoverTile = scene.field.GetTileAtPosition(hover.Position);
            SetHover(hoverTile);
        }
    }

    /// <summary>
    /// Rebuilds every tile's base accent from scene.map and clears all borders. Move and MoveLast
    /// show when movement is allowed or for a melee action; Activate and MoveActivate tiles show as
    /// obstacles only when movement is allowed.
    /// </summary>
    void SetAccents() {
        for (int x = 0; x < scene.mapWidth; x++) {
            for (int y = 0; y < scene.mapHeight; y++) {
                FieldTile tileObject = scene.field.GetTileAtIndex(x, y);
                if (tileObject == null)
                    continue;
                tileObject.border = FieldTileBorder.None;
                if (scene.map[x, y].type == BattleTileType.Self)
                    tileObject.accent = FieldTileAccent.Selected;
                else {
                    if ((_allowMovement || _meleeAction) && scene.map[x, y].type == BattleTileType.MoveLast)
                        tileObject.accent = FieldTileAccent.MoveLast;
                    else if ((_allowMovement || _meleeAction) && scene.map[x, y].type == BattleTileType.Move)
                        tileObject.accent = FieldTileAccent.Move;
                    else if (_allowMovement && (scene.map[x, y].type == BattleTileType.Activate || scene.map[x, y].type == BattleTileType.MoveActivate))
                        tileObject.accent = FieldTileAccent.Obstacle;
                    else
                        tileObject.accent = FieldTileAccent.None;
                }
            }
        }
    }

    /// <summary>
    /// Overlays the current action's targets on the base accents and does nothing when there is no
    /// action or it is unavailable.
    /// </summary>
    void SetActionTargets() {
        if (!_currentDecision.action || !_currentDecision.action.IsAvailable())
            return;
        ActionTargetType targetType = _currentDecision.action.GetTargetType();
        // Only an action whose name contains "Resurrect" gets a heal preview on any-creature
        // targets.
        bool isResurrect = currentDecision.action.name.Contains("Resurrect");
        for (int x = 0; x < scene.mapWidth; x++) {
            for (int y = 0; y < scene.mapHeight; y++) {
                FieldTile tileObject = scene.field.GetTileAtIndex(x, y);
                if (tileObject == null)
                    continue;
                FieldTileAccent accent = tileObject.accent;
                ActionTargetCheckInfo targetInfo = _currentDecision.action.CheckTarget(tileObject, false);
                // MoveAndAction tiles count as targets only for melee, since only melee can be
                // answered by move-then-attack in TouchTile. Targets are marked Action in
                // scene.map and get an accent by target type, plus a heal preview for allies and a
                // damage preview for enemies.
                if (targetInfo == ActionTargetCheckInfo.Action || targetInfo == ActionTargetCheckInfo.ActionHalf || (targetInfo == ActionTargetCheckInfo.MoveAndAction && _meleeAction)) {
                    switch (targetType) {
                        case ActionTargetType.Ally:
                            accent = FieldTileAccent.Ally;
                            scene.map[x, y].type = BattleTileType.Action;
                            SetHealHint(tileObject);
                            break;
                        case ActionTargetType.Enemy:
                            accent = targetInfo == ActionTargetCheckInfo.ActionHalf ? FieldTileAccent.EnemyHalf : FieldTileAccent.Enemy;
                            scene.map[x, y].type = BattleTileType.Action;
                            SetDamageHint(tileObject);
                            break;
                        case ActionTargetType.AnyCreature:
                            accent = FieldTileAccent.Neutral;
                            scene.map[x, y].type = BattleTileType.Action;
                            if (isResurrect)
                                SetHealHint(tileObject);
                            break;
                        case ActionTargetType.FreeTile:
                        case ActionTargetType.AnyTile:
                            accent = FieldTileAccent.TargetTile;
                            scene.map[x, y].type = BattleTileType.Action;
                            break;
                    }
                } else if (targetInfo == ActionTargetCheckInfo.Hint) {
                    // Hint tiles reuse the MoveLast accent and set the map's hint flag, without
                    // becoming tappable targets.
                    accent = FieldTileAccent.MoveLast;
                    scene.map[x, y].hint = true;
                }
                // The action gets the last say on each tile's accent, whatever the check result
                // was.
                _currentDecision.action.ModifyTileAccent(tileObject, targetInfo, ref accent);
                tileObject.accent = accent;
            }
        }
    }

    /// <summary>
    /// Draws a dotted outline around all tiles within range hex steps of center. A breadth-first
    /// search over the six Utilities.Directions gives each tile its step count; tiles at exactly
    /// range stop expanding and emit one segment per side facing a tile one step outside. Segments
    /// are linked into chains, and each chain is then walked and dotted about every 20 units of
    /// border length under a new _perimeter object.
    /// </summary>
    public void BuildPerimeter(IntVector2 center, int range) {
        Field field = scene.field;
        if (_perimeterUtility == null)
            _perimeterUtility = new PerimeterSegment[20];
        UtilityMap map = scene.AcquireUtilityMap();
        IntVector2 tilePoint;
        tilePoint = center;
        map.map[tilePoint.x, tilePoint.y].marked = true;
        map.map[tilePoint.x, tilePoint.y].value = 0;
        map.queue.Enqueue(tilePoint);
        while (map.queue.Count > 0) {
            tilePoint = map.queue.Dequeue();
            // When a ring tile is dequeued, every tile at the same distance is already marked, so
            // an unmarked field neighbour lies at range + 1; sides facing off-field get no
            // segment, leaving the chain open there.
            if (map.map[tilePoint.x, tilePoint.y].value == range) {
                int first = _perimeterCount, count = 0;
                for (int i = 0; i < 6; i++) {
                    IntVector2 newPoint = tilePoint + Utilities.Directions[i];
                    if (!field.GetTileAtIndex(newPoint) || map.map[newPoint.x, newPoint.y].marked)
                        continue;
                    PerimeterSegment segment;
                    segment.tile = tilePoint;
                    segment.direction = i;
                    segment.prev = -1;
                    segment.next = -1;
                    if (_perimeterCount == _perimeterUtility.Length)
                        Array.Resize(ref _perimeterUtility, _perimeterUtility.Length + 10);
                    _perimeterUtility[_perimeterCount] = segment;
                    _perimeterCount++;
                    count++;
                }
                if (count == 0)
                    continue;
                // Stores first + 1 so that 0 still means no segments; neighbours use it later to
                // find this tile's segments, which sit contiguously from first.
                map.map[tilePoint.x, tilePoint.y].flags = (uint)(first + 1);
                // Sides in consecutive directions are adjacent hexagon edges. For segments with
                // directions 4, 5, 0: 4 links to 5, and 5 links to 0 through (5 + 1) % 6; 0 does
                // not link back to 4.
                if (count > 1) {
                    for (int i = 0; i < count; i++) {
                        int j = (i + 1) % count;
                        PerimeterSegment s1 = _perimeterUtility[first + i], s2 = _perimeterUtility[first + j];
                        if ((s1.direction + 1) % 6 == s2.direction) {
                            s1.next = first + j;
                            _perimeterUtility[first + i] = s1;
                            s2.prev = first + i;
                            _perimeterUtility[first + j] = s2;
                        }
                    }
                }
                // Open ends are joined to ring tiles processed earlier. A segment facing 2 with no
                // prev checks the neighbour in direction 1 for a segment facing 3; with no next,
                // it checks the neighbour in direction 3 for a segment facing 1.
                for (int i = first; i < _perimeterCount; i++) {
                    PerimeterSegment segment = _perimeterUtility[i];
                    if (segment.prev < 0) {
                        int d = (segment.direction + 5) % 6;
                        IntVector2 newPoint = tilePoint + Utilities.Directions[d];
                        if (field.GetTileAtIndex(newPoint) && map.map[newPoint.x, newPoint.y].marked && map.map[newPoint.x, newPoint.y].flags > 0) {
                            d = (d + 2) % 6;
                            // Walks forward from the neighbour's first segment while entries still
                            // belong to that tile, relying on each tile's segments being
                            // contiguous.
                            for (int pi = (int)(map.map[newPoint.x, newPoint.y].flags - 1); ; pi++) {
                                PerimeterSegment newSegment = _perimeterUtility[pi];
                                if (newSegment.tile != newPoint)
                                    break;
                                if (newSegment.direction == d) {
                                    if (newSegment.next < 0) {
                                        segment.prev = pi;
                                        _perimeterUtility[i] = segment;
                                        newSegment.next = i;
                                        _perimeterUtility[pi] = newSegment;
                                    } else {
                                        Debug.LogWarning("algorithm bug");
                                    }
                                    break;
                                }
                            }
                        }
                    }
                    if (segment.next < 0) {
                        int d = (segment.direction + 1) % 6;
                        IntVector2 newPoint = tilePoint + Utilities.Directions[d];
                        if (field.GetTileAtIndex(newPoint) && map.map[newPoint.x, newPoint.y].marked && map.map[newPoint.x, newPoint.y].flags > 0) {
                            d = (d + 3 + 1) % 6;
                            for (int pi = (int)(map.map[newPoint.x, newPoint.y].flags - 1); ; pi++) {
                                PerimeterSegment newSegment = _perimeterUtility[pi];
                                if (newSegment.tile != newPoint)
                                    break;
                                if (newSegment.direction == d) {
                                    if (newSegment.prev < 0) {
                                        segment.next = pi;
                                        _perimeterUtility[i] = segment;
                                        newSegment.prev = i;
                                        _perimeterUtility[pi] = newSegment;
                                    } else {
                                        Debug.LogWarning("algorithm bug");
                                    }
                                    break;
                                }
                            }
                        }
                    }
                }
            } else {
                // Inner tiles expand to unmarked field neighbours at distance + 1.
                for (int i = 0; i < 6; i++) {
                    IntVector2 newPoint = tilePoint + Utilities.Directions[i];
                    if (!field.GetTileAtIndex(newPoint) || map.map[newPoint.x, newPoint.y].marked)
                        continue;
                    map.map[newPoint.x, newPoint.y].marked = true;
                    map.map[newPoint.x, newPoint.y].value = map.map[tilePoint.x, tilePoint.y].value + 1;
                    map.queue.Enqueue(newPoint);
                }
            }
        }
        scene.ReleaseUtilityMap(map);

        // With no side facing a tile outside the range, nothing is drawn and _perimeter is left as
        // it was.
        if (_perimeterCount == 0)
            return;

        GameObject perimeter = _perimeter = new GameObject("Perimeter");
        Transform perimeterTransform = perimeter.transform;
        perimeterTransform.parent = field.transform;
        perimeterTransform.localPosition = new Vector3(0f, 0f, -0.1f);
        // Dot positions are built in the space of GetPositionAtIndex and shifted by this position
        // before being set as local positions under the root.
        Vector3 offset = perimeterTransform.position;
        PPSpriteBundle spriteBundle = field.tilePrototype.GetComponent<PPSprite>().spriteBundle;
        // Each segment not yet drawn starts a chain; drawn segments get direction -1, so every
        // chain is drawn once.
        for (int si = 0; si < _perimeterCount; si++) {
            if (_perimeterUtility[si].direction < 0)
                continue;
            // Walks prev links back to the chain head. In a closed loop the walk stops at the
            // segment after si, and headMax becomes that head so the forward walk ends at si; in
            // an open chain headMax is -1, the next value at its end.
            int head = si;
            while (_perimeterUtility[head].prev != -1 && _perimeterUtility[head].prev != si)
                head = _perimeterUtility[head].prev;
            int headMax = _perimeterUtility[head].prev == si ? head : -1;
            PerimeterSegment segment = _perimeterUtility[head];
            float length = field.GetBorderLength(segment.direction);
            while (segment.next != headMax) {
                segment = _perimeterUtility[segment.next];
                length += field.GetBorderLength(segment.direction);
            }
            // For a chain 130 units long, dotCount is 6 and dotGap 130 / 6 ≈ 21.7. An open chain
            // gets a seventh dot so both ends are dotted; a closed loop does not, since its end
            // meets its start.
            int dotCount = Mathf.FloorToInt(length / 20f);
            float dotGap = length / dotCount;
            if (headMax < 0)
                dotCount += 1;
            segment = _perimeterUtility[head];
            _perimeterUtility[head].direction = -1;
            float l0 = field.GetBorderLength(segment.direction);
            float l1 = 0f;
            // l1 is the distance along the current segment and l0 its length. Passing l0 moves to
            // the next segment carrying the remainder; on the last segment of an open chain l1 is
            // clamped to l0, so the final dot lands on the end.
            while (dotCount > 0) {
                if (l1 > l0) {
                    if (segment.next != headMax) {
                        int newSegmentIndex = segment.next;
                        segment = _perimeterUtility[newSegmentIndex];
                        _perimeterUtility[newSegmentIndex].direction = -1;
                        l1 -= l0;
                        l0 = field.GetBorderLength(segment.direction);
                        continue;
                    } else {
                        l1 = l0;
                    }
                }
                Vector2 seg0, seg1;
                field.GetBorderLine(segment.direction, out seg0, out seg1);
                // Interpolates along this edge's border line, then offsets to the tile's position.
                Vector3 dotPoint = Vector2.Lerp(seg0, seg1, l1 / l0);
                dotPoint += field.GetPositionAtIndex(segment.tile.x, segment.tile.y);
                dotPoint -= offset;
                dotPoint.z = 0f;
                GameObject dot = new GameObject("Dot");
                Transform dotTransform = dot.transform;
                dotTransform.parent = perimeterTransform;
                dotTransform.localPosition = dotPoint;
                PPSprite ppSprite = dot.AddComponent<PPSprite>();
                ppSprite.spriteBundle = spriteBundle;
                ppSprite.startSprite = "dot";
                ppSprite.startColor = new Color(1f, 0.4f, 0f);
                ppSprite.opacity = 0.8f;
                l1 += dotGap;
                dotCount--;
            }
        }
        // Empties the pool for the next call.
        _perimeterCount = 0;
    }

    /// <summary>
    /// Shows the current action's predicted damage range on the tile's creature. No creature or a
    /// dead one returns false, which lets SetHover fall back to the heal hint.
    /// </summary>
    bool SetDamageHint(FieldTile tile) {
        CreatureStack stack = tile.creature;
        if (!stack || stack.isDead)
            return false;
        DamageInput input = _currentDecision.action.GetDamageInput(tile);
        CreatureStack owner = _currentDecision.action.owner;
        // Damage uses the owner's stack count, or 1 when the action has no owner.
        DamageData data = CreatureStack.CalculateDamageDataWithEffects(stack, owner, owner ? owner.count : 1, _currentDecision.action, input);
        int min = 0, max = 0;
        if (data.hasDamage) {
            // Both fixed-point bounds are floored to ints and passed through value effects; with
            // no damage, 0 to 0 is shown.
            min = CreatureStack.ProcessDamageValueEffects((int)(long)FixMath.NET.Fix64.Floor(data.minValue), stack, owner, _currentDecision.action, false, data.type);
            max = CreatureStack.ProcessDamageValueEffects((int)(long)FixMath.NET.Fix64.Floor(data.maxValue), stack, owner, _currentDecision.action, false, data.type);
        }
        // Returns SetDamage's result and forwards whether the profession bonus flag is set.
        return stack.indication.damageIndicator.SetDamage(min, max, (data.flags & ActionDamageFlags.ProfessionBonusFlag) > 0);
    }

    /// <summary>
    /// Shows one predicted heal value as both bounds of the indicator, passing true as the last
    /// flag, unlike SetDamageHint; no creature or a dead one returns false.
    /// </summary>
    bool SetHealHint(FieldTile tile) {
        CreatureStack stack = tile.creature;
        if (!stack || stack.isDead)
            return false;
        HealingInput input = _currentDecision.action.GetHealingValue(tile);
        int heal = stack.CalculateHealingValue(_currentDecision.action.owner, _currentDecision.action, input);
        return stack.indication.damageIndicator.SetDamage(heal, heal, false, true);
    }
}
