/*
 * Applicator base for spells: holds the owning spell and a level-based Configure hook that does
 * nothing by default.
 */
using UnityEngine;

public abstract class SpellApplicatorBase : ActionApplicatorBase, BravelandOnline.ISpellComponent
{
    public Spell spell { get; set; }

    public virtual void Configure(int level, BattlePlayerBase player)
    {
    }
}
