using System.Collections;
using System.Collections.Generic;
using BravelandOnline.Core;
using UnityEngine;

namespace BravelandOnline
{

  /// <summary>
  /// Player driven by the local profile: Configure takes max and start runes from it and builds
  /// spells from the spell provider, then Initialize binds those spells and the spells button. Each
  /// new turn reopens spell casting and may recover one rune, and casting one spell closes casting
  /// until the next turn. Rune changes on the Player side are written back to the profile and
  /// saved.
  /// </summary>
  public class BattlePlayer : BattlePlayerBase
  {

    public int startRunes;

    /// <summary>
    /// Sums the full cost of every spell cast, even when runes were clamped at zero.
    /// </summary>
    public int runesSpent { get; private set; }

    bool _hasSpells;
    SpellsButton _specialButton;
    bool _spellsAvailable;

    public override bool isAiBattleSupported
    {
      get
      {
        // AI battle mode applies only to the Player side.
        return side == PlayerSide.Player;
      }
    }

    void Awake()
    {
      // Defaults to the current profile; SetPlayerProvider can replace it afterward.
      player = Player.current;
    }

    public void SetPlayerProvider(IPlayerProvider player)
    {
      this.player = player;
    }

    public override void Configure()
    {
      Player player = Player.current;
      maxRunes = player.GetMaxRunes();
      // Starting runes are the profile's runes capped at the max.
      startRunes = Mathf.Min(player.runes, maxRunes);
      runes = startRunes;
      consumedRunes = 0;
      InstantiateSpells(spellProvider, this, out availableSpells);
    }

    public override bool hasSpecialButton
    {
      get
      {
        return _hasSpells;
      }
    }

    public override bool isSpecialButtonAvailable
    {
      get
      {
        return _spellsAvailable;
      }
    }

    public SpellsHeroPopupBase currentSpellsPopup { get; private set; }

    /// <summary>
    /// _hasSpells becomes true only if at least one spell survives the Unity object check; each
    /// such spell is bound to this player and initialized.
    /// </summary>
    public override void Initialize(SpellsButton specialButton)
    {
      _specialButton = specialButton;

      _hasSpells = false;
      if (availableSpells != null)
      {
        for (int i = 0; i < availableSpells.Length; i++)
        {
          if (availableSpells[i])
          {
            _hasSpells = true;
            availableSpells[i].SetPlayer(this);
            availableSpells[i].Initialize();
          }
        }
      }
    }

    public override void RefreshSpecialButton()
    {
      _specialButton.value = runes;
    }

    /// <summary>
    /// Opens the spells popup and makes the state wait on it. With a tutorial, the coroutine yields
    /// each frame while the tutorial holds the special-popup-start phase, and a cancelled decision
    /// destroys the popup and clears the wait.
    /// </summary>
    public override IEnumerator ProcessSpecialButton(WaitingForPlayerActionState state)
    {
      BattleScene scene = state.scene;
      var popup = SpellsCastNewPopup.Spawn(_specialButton.spellsPopupPrototype, this, state);
      currentSpellsPopup = popup;
      state.Wait(popup);
      scene.skipPhase = false;
      if (scene.tutorial != null)
      {
        BattlePlayerDecision d = state.currentDecision;
        while (scene.tutorial.ProcessDecisionPhase(scene, BattleTutorialDecisionPhase.SpecialPopupStart, ref d))
        {
          yield return null;
        }
        if (d.cancel)
        {
          scene.skipPhase = true;
        }
      }
      if (scene.skipPhase)
      {
        Destroy(popup.gameObject);
        currentSpellsPopup = null;
        state.Wait(null);
      }
    }

    public override bool CheckSpellAvailable(Spell spell)
    {
      // Needs casting open this turn and enough runes: a cost of 3 with 3 runes passes.
      return _spellsAvailable && !(runes < spell.runeCost);
    }

    public override Spell FindSpell(string name)
    {
      if (availableSpells == null)
      {
        return null;
      }
      for (int i = 0; i < availableSpells.Length; i++)
      {
        if (availableSpells[i] && availableSpells[i].className == name)
        {
          return availableSpells[i];
        }
      }
      return null;
    }

    public override void ConsumeSpell(Spell spell)
    {
      runesSpent += spell.runeCost;
      runes = Mathf.Max(0, runes - spell.runeCost);
      // Closes casting until StartNewTurn opens it again.
      _spellsAvailable = false;
      if (side == PlayerSide.Player)
      {
        Player.current.SpendRunes(spell.runeCost);
        LocalSave();
      }
    }

    public override int AddRunes(int value, bool buy, AnimationSequence animationSequence)
    {
      // The base method clamps and records the gain; only the clamped amount is animated.
      return AnimateAddRunes(base.AddRunes(value, buy, animationSequence), this, animationSequence);
    }

    /// <summary>
    /// Animates only a positive gain for a player with a special button; without a sequence it
    /// starts its own coroutine on the player, which acquires a sequence and releases it when
    /// finished.
    /// </summary>
    public static int AnimateAddRunes(int value, BattlePlayerBase player, AnimationSequence animationSequence)
    {
      if (value > 0 && player.hasSpecialButton)
      {
        if (animationSequence != null)
        {
          AnimateAddRunesInternal(value, animationSequence);
        }
        else
        {
          player.StartCoroutine(AnimateAddRunesCoroutine(value));
        }
      }
      return value;
    }

    static void AnimateAddRunesInternal(int value, AnimationSequence animationSequence)
    {
      AnimationBase runeGainAnimation = AnimationBase.GetAnimation(BattleScene.current.ui.rageButton.generateRageAnimation);
      var counter = runeGainAnimation.GetComponent<RuneCounterAnimation>();
      if (counter)
      {
        counter.delta = value;
      }
      animationSequence.Play(runeGainAnimation, null, null);
    }

    static IEnumerator AnimateAddRunesCoroutine(int value)
    {
      AnimationSequence ani = AnimationSequence.Acquire();
      AnimateAddRunesInternal(value, ani);
      while (!ani.CheckFinished())
      {
        yield return null;
      }
      ani.Release();
    }

    public override IEnumerator StartNewTurn()
    {
      _spellsAvailable = true;
      // Recovery runs from round 2 through the provider's max recovery round; with a max of 4,
      // rounds 2, 3 and 4 each add a rune. The turn waits for the gain animation to finish.
      if (BattleScene.current.currentRound > 1 && BattleScene.current.currentRound <= spellProvider.GetMaxRuneRecoveryRound())
      {
        AnimationSequence ani = AnimationSequence.Acquire();
        AddRunes(1, false, ani);
        while (!ani.CheckFinished())
        {
          yield return null;
        }
        ani.Release();
      }
    }

    public override IEnumerator OnWin(BattleScene scene, BattlePlayerBase winner)
    {
      // Only the local Player side receives the win reward; no coroutine is returned.
      if (side == PlayerSide.Player)
      {
        TransferRunesToPlayer(runes, maxRunes, startRunes);
      }
      return null;
    }

  }

}
