/*
 * Coroutines that play a creature in an offer popup: AttackAnimation loops forever through a
 * one-second rest, an attack action and a return to idle, and each creature-named method hands
 * back that same loop. DieStone plays the stone's death to its end and then runs EnemyHide to its
 * end. Each action is retained while it is polled and released once it has finished.
 */
using System.Collections;
using UnityEngine;

namespace BravelandOnline
{
    // The offer showcases that no scene of their own was made for: the creature attacks, rests and attacks again.
    public abstract partial class CreatureOfferAnimationPopup
    {
        IEnumerator AttackAnimation(Creature c)
        {
            // The loop has no exit; it stops only when whatever runs the coroutine stops running
            // it.
            while (true)
            {
                yield return new WaitForSeconds(1f);
                // Retain gives this loop its own reference to the action while it polls
                // isFinished; the matching Release below gives it up.
                var attack = c.SetAction("e_unit_attack").Retain();
                while (!attack.isFinished)
                    yield return null;
                attack.Release();
                // The idle set here lasts through the wait at the top of the next pass, so each
                // cycle is one second of rest, then one attack.
                c.SetIdle();
            }
        }

        /// <summary>
        /// Each call returns a new enumerator, so every creature runs its own cycle.
        /// </summary>
        IEnumerator BarbarianAnimation(Creature c) { return AttackAnimation(c); }
        IEnumerator HunterAnimation(Creature c) { return AttackAnimation(c); }
        IEnumerator ThornAnimation(Creature c) { return AttackAnimation(c); }
        IEnumerator CalypsoAnimation(Creature c) { return AttackAnimation(c); }
        IEnumerator WizardAnimation(Creature c) { return AttackAnimation(c); }
        IEnumerator BatAnimation(Creature c) { return AttackAnimation(c); }
        IEnumerator GhostDreadfulAnimation(Creature c) { return AttackAnimation(c); }
        IEnumerator MonkAnimation(Creature c) { return AttackAnimation(c); }
        IEnumerator YetiAnimation(Creature c) { return AttackAnimation(c); }
        IEnumerator EntAnimation(Creature c) { return AttackAnimation(c); }
        IEnumerator OgreAnimation(Creature c) { return AttackAnimation(c); }
        IEnumerator CannoneerAnimation(Creature c) { return AttackAnimation(c); }
        IEnumerator ArbalesterAnimation(Creature c) { return AttackAnimation(c); }
        IEnumerator BosunAnimation(Creature c) { return AttackAnimation(c); }
        IEnumerator FairyAnimation(Creature c) { return AttackAnimation(c); }
        IEnumerator FrogmanAnimation(Creature c) { return AttackAnimation(c); }
        IEnumerator BardAnimation(Creature c) { return AttackAnimation(c); }

        // The enemy's blow breaks the stone, and the enemy fades away until the next round.
        IEnumerator DieStone(Creature stone, Creature enemy)
        {
            // Retained and polled like the attack above, and released only after it has finished.
            var dead = stone.SetDead(false).Retain();
            while (!dead.isFinished)
                yield return null;
            dead.Release();
            // Yielding the enumerator makes Unity run EnemyHide to its end before this coroutine
            // ends.
            yield return EnemyHide(enemy, null);
        }
    }
}
