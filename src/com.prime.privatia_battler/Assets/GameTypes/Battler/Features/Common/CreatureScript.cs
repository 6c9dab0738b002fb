/*
 * Base class for per-creature battle scripts. Configure stores the stack and its creature, which
 * subclasses read in the later hooks, so Configure must run before them. The turn, damage and
 * death hooks do nothing by default, and the coroutine hooks return null.
 */
using System.Collections;
using UnityEngine;

public abstract class CreatureScript : MonoBehaviour
{
    public CreatureStack stack { get; protected set; }
    public Creature creature { get; protected set; }

    /// <summary>
    /// ResurrectOnDeath sets this after a successful revival.
    /// </summary>
    public bool preventAfterDeath { get; set; }

    public virtual void Configure(CreatureStack stack)
    {
        this.stack = stack;
        this.creature = stack.creature;
    }

    public virtual void OnInitialize()
    {
    }

    public virtual void OnNewTurn()
    {
    }

    public virtual IEnumerator OnTakeDamage(ActionBase dealerAction, CreatureStack dealer, BattlePlayerBase dealerPlayer, ref int damage, ref bool isAlive)
    {
        return null;
    }

    public virtual IEnumerator OnDeath(CreatureStack killer, BattlePlayerBase killerPlayer)
    {
        return null;
    }

    public virtual void OnNextCreatureTurn(CreatureStack creature)
    {
    }
}
