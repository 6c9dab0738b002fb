/*
 * Computer-controlled battle player. Setup stores the player provider and the AI state. Configure
 * takes runes and spells from spellProvider, and Initialize binds each spell to this player. The
 * _spellAvailable flag is raised by StartNewTurn and dropped by SkipSpell or ConsumeSpell, and
 * both isSpecialButtonAvailable and CheckSpellAvailable read it.
 */
using System.Collections;
using System.Collections.Generic;
using BravelandOnline.Core;
using UnityEngine;

namespace BravelandOnline
{
  // The computer's side of a battle: its stacks decide through the AI state, and it casts the spells of the
  // player it plays for (at most one a round, while its mana lasts).
  public class BattleCpuPlayer : BattlePlayerBase
  {
    // Factor on the counts of its stacks.
    public float adjustDifficulty = 1f;

    /// <summary>
    /// When null, GetDecisionState falls back to the base class's state.
    /// </summary>
    BattleStateBase _aiState;
    bool _spellAvailable;

    public void Setup(IPlayerProvider provider, BattleStateBase aiState)
    {
      player = provider;
      _aiState = aiState;
    }

    public override void Configure()
    {
      if (spellProvider == null)
      {
        return;
      }
      // Both the cap and the current runes start at the provider's rune count.
      maxRunes = runes = spellProvider.runes;
      InstantiateSpells(spellProvider, this, out availableSpells);
    }

    public override void Initialize(SpellsButton specialButton)
    {
      if (availableSpells == null)
      {
        return;
      }
      for (int i = 0; i < availableSpells.Length; i++)
      {
        // Unity's bool conversion skips empty or destroyed entries.
        if (availableSpells[i])
        {
          availableSpells[i].SetPlayer(this);
          availableSpells[i].Initialize();
        }
      }
    }

    public override bool isSpecialButtonAvailable
    {
      get { return _spellAvailable && GetAvailableSpells().Length > 0; }
    }

    public override BattleStateBase GetDecisionState(BattleScene scene, CreatureStack currentStack, bool requireAi)
    {
      return _aiState ?? base.GetDecisionState(scene, currentStack, requireAi);
    }

    public override IEnumerator StartNewTurn()
    {
      _spellAvailable = true;
      // No coroutine work is done; the turn start only re-opens spell casting.
      return null;
    }

    public void SkipSpell()
    {
      _spellAvailable = false;
    }

    public override bool CheckSpellAvailable(Spell spell)
    {
      return _spellAvailable && spell.runeCost <= runes;
    }

    public override Spell FindSpell(string name)
    {
      foreach (var spell in GetAvailableSpells())
      {
        if (spell && spell.className == name)
        {
          return spell;
        }
      }
      return null;
    }

    public override void ConsumeSpell(Spell spell)
    {
      // The clamp keeps runes at zero or above, even if the cost exceeds them.
      runes = Mathf.Max(0, runes - spell.runeCost);
      _spellAvailable = false;
    }

    protected override void ProcessLoadedArmy(List<CreatureStack> army)
    {
      // A factor of about 1 leaves the counts as loaded.
      if (Mathf.Approximately(adjustDifficulty, 1f))
      {
        return;
      }
      foreach (var stack in army)
      {
        // A count of 3 at 0.2 gives 0.6, which rounds to 1; a count of 2 gives 0.4, which rounds
        // to 0 and is raised to 1, so no stack is emptied.
        stack.count = Mathf.Max(1, Mathf.RoundToInt(stack.count * adjustDifficulty));
      }
    }
  }
}
