/*
 * Scripted tutorial for a shooter's special ability. It picks the player's first alive shooter
 * whose first special action is a ranged action, and the enemy stack on the highest tile row, then
 * walks the user through selecting the ability and targeting that enemy. The coroutine ends
 * without any message when no such shooter exists, its ability is locked, or no enemy is alive.
 */
using System.Collections.Generic;
using UnityEngine;
using RalteNex;

namespace BravelandOnline
{
    public class SpecialTutorial : BattleTutorialLogic
    {
        public override IEnumerator<BattleTutorialState> Logic()
        {
            GlobalSingleton<PlatformExtrasManager>.current.LogStartTutorial("special-ability");
            CreatureStack archer = null;
            for (int i = 0; i < scene.userPlayer.aliveArmy.Count; i++)
            {
                var stack = scene.userPlayer.aliveArmy[i];
                // The null and length checks come before the index, so creatures without special
                // actions are skipped rather than indexed.
                if (stack.creature.isShooter && stack.creature.specialActions != null && stack.creature.specialActions.Length > 0 && stack.creature.specialActions[0] &&
                    stack.creature.specialActions[0] is ActionRanged)
                {
                    archer = stack;
                    break;
                }
            }

            // Without a suitable archer, or with its ability locked, the tutorial is skipped.
            if (!archer || archer.creature.specialActions[0].isLocked)
                yield break;

            CreatureStack enemy = null;
            for (int i = 0; i < scene.cpuPlayer.aliveArmy.Count; i++)
            {
                var stack = scene.cpuPlayer.aliveArmy[i];
                // A stack replaces the current pick only if its tile row is strictly greater, so
                // ties keep the earliest stack in the list.
                if (enemy && (stack.tile.index.y <= enemy.tile.index.y))
                    continue;
                enemy = stack;
            }
            if (!enemy)
                yield break;

            // в бой
            yield return BattleTutorial.SkipUntil(archer, BattleTutorialDecisionPhase.SelectStart);
            yield return BattleTutorial.Wait(1.0f);
            // укажем на способность
            var msg = (BattleTutorialMessageCorner)scene.ShowTutorialMessage(scene.tutorialMessageWaitPrototype, scene.ui.specialButton[0].transform.position, BattleTutorialLogic.GetMessage("Tutorial.Special.1"), null);
            msg.down = true;
            yield return msg.WaitTutorial(3 * 60);
            // и все равно разбор заклинания
            msg = (BattleTutorialMessageCorner)scene.ShowTutorialMessage(scene.tutorialMessageArrowPrototype, scene.ui.specialButton[0].transform.position, BattleTutorialLogic.GetMessage("Tutorial.Special.2"), null);
            msg.down = true;
            // Progress waits until the user selects this exact special action; the arrow stays
            // until then.
            yield return BattleTutorial.WaitForUserSelect(BattleDecisionType.SpecialAction, archer.creature.specialActions[0]);
            msg.Close();
            // укажем на цель
            msg = scene.ShowTutorialMessageArrow(enemy.tile, BattleTutorialLogic.GetMessage("Tutorial.Special.3"), false);
            msg.right = true;
            // Continues only once the user aims the special action at the chosen enemy's tile.
            yield return BattleTutorial.WaitForUser(BattleDecisionType.SpecialAction, enemy.tile, true);
            msg.Close();
            // окончание
            yield return BattleTutorial.WaitUntil(archer, BattleTutorialDecisionPhase.SelectStart);
            msg = (BattleTutorialMessageCorner)scene.ShowTutorialMessage(scene.tutorialMessageWaitPrototype, scene.ui.specialButton[0].transform.position, BattleTutorialLogic.GetMessage("Tutorial.Special.4"), null);
            msg.down = true;
            yield return msg.WaitTutorial(3 * 60);
        }
    }
}
