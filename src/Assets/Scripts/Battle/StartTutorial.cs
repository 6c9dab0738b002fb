/*
 * Scripted opening tutorial built around six creatures assigned from outside. The coroutine issues
 * fixed commands on the ghost's and the close skeleton's turns. On the player's stacks it shows
 * messages and waits for the user to make the exact prescribed move or attack. Later sections run
 * only while the creatures they refer to are alive, so a battle that departs from the script skips
 * them instead of pointing at dead stacks.
 */
using System.Collections.Generic;
using UnityEngine;
using RalteNex;

namespace BravelandOnline
{
    public class StartTutorial : BattleTutorialLogic
    {
        public Creature peasant;
        public Creature peasant2;
		public Creature archer;
        public Creature ghost;
        public Creature skeletonClose;
        public Creature skeletonFar;
        public override IEnumerator<BattleTutorialState> Logic()
        {
            GlobalSingleton<PlatformExtrasManager>.current.LogStartTutorial("start_tutorial");
            // обходной маневр
            yield return BattleTutorial.SkipUntil(ghost.stack);
            var targetTile = scene.field.GetTileAtIndex(4,3);
            yield return BattleTutorial.Command(BattleDecision.Move(targetTile.index));
            yield return BattleTutorial.Command(BattleDecision.EndTurn);

            // в бой
            yield return BattleTutorial.SkipUntil(peasant.stack, BattleTutorialDecisionPhase.SelectStart);
            // The first message is formatted with the peasant stack's count.
            var msg = scene.ShowTutorialMessageWait(peasant.stack.tile, string.Format(BattleTutorialLogic.GetMessage("Tutorial.Basics.1"), peasant.stack.count));
            yield return msg.WaitTutorial(60 * 3);
            msg = scene.ShowTutorialMessageWait(peasant.stack.tile, BattleTutorialLogic.GetMessage("Tutorial.Basics.2"));
            yield return msg.WaitTutorial(60 * 3);

            // вышли вперед
            targetTile = scene.field.GetTileAtIndex(3,3);
            msg = scene.ShowTutorialMessageWait(targetTile, BattleTutorialLogic.GetMessage("Tutorial.Basics.3"));
            yield return msg.WaitTutorial(60 * 3);
            msg = scene.ShowTutorialMessageArrow(targetTile, BattleTutorialLogic.GetMessage("Tutorial.Basics.4"));
            // Continues only after the user moves to tile (3,3).
            yield return BattleTutorial.WaitForUser(BattleDecisionType.Move, targetTile, true);
            msg.Close();

            // обход
            yield return BattleTutorial.SkipUntil(peasant.stack, BattleTutorialDecisionPhase.SelectStart);
            msg = scene.ShowTutorialMessageWait(ghost.stack.tile, BattleTutorialLogic.GetMessage("Tutorial.Basics.5"));
            yield return msg.WaitTutorial(60 * 3);
            msg = scene.ShowTutorialMessageArrow(ghost.stack.tile, BattleTutorialLogic.GetMessage("Tutorial.Basics.6"));
			// Requires the default action on the ghost's tile.
			yield return BattleTutorial.WaitForUser(BattleDecisionType.DefaultAction, ghost.stack.tile, true);
            msg.Close();
			// The follow-up messages are shown on the second peasant's turn only if both the ghost
			// and that peasant are still alive.
			if (!ghost.stack.isDead && !peasant2.stack.isDead)
			{
				yield return BattleTutorial.SkipUntil(peasant2.stack, BattleTutorialDecisionPhase.SelectStart);
				msg = scene.ShowTutorialMessageWait(ghost.stack.tile, BattleTutorialLogic.GetMessage("Tutorial.Basics.7"));
				yield return msg.WaitTutorial(60 * 3);
				msg = scene.ShowTutorialMessageWait(ghost.stack.tile, BattleTutorialLogic.GetMessage("Tutorial.Basics.8"));
				yield return msg.WaitTutorial(60 * 3);
			}

			// стрелок
			if (!archer.stack.isDead && !skeletonClose.stack.isDead && !skeletonFar.stack.isDead)
			{
				// обход второй
				yield return BattleTutorial.SkipUntil(skeletonClose.stack);
				// The close skeleton's turn is scripted to move to tile (6,4).
				targetTile = scene.field.GetTileAtIndex(6, 4);
				yield return BattleTutorial.Command(BattleDecision.Move(targetTile.index));
				yield return BattleTutorial.Command(BattleDecision.EndTurn);

				// в бой стрелок
				yield return BattleTutorial.SkipUntil(archer.stack, BattleTutorialDecisionPhase.SelectStart);
				msg = scene.ShowTutorialMessageWait(archer.stack.tile, string.Format(BattleTutorialLogic.GetMessage("Tutorial.Ranged.1"), archer.stack.count));
				yield return msg.WaitTutorial(60 * 3);
				msg = scene.ShowTutorialMessageWait(skeletonFar.stack.tile, BattleTutorialLogic.GetMessage("Tutorial.Ranged.2"));
				msg.right = true;
				yield return msg.WaitTutorial(60 * 3);
				msg = scene.ShowTutorialMessageCenter(skeletonClose.stack.tile, BattleTutorialLogic.GetMessage("Tutorial.Ranged.3"));
				yield return msg.WaitTutorial(60 * 3);
				msg = scene.ShowTutorialMessageCenter(skeletonClose.stack.tile, BattleTutorialLogic.GetMessage("Tutorial.Ranged.4"));
				yield return msg.WaitTutorial(60 * 3);
				msg = scene.ShowTutorialMessageArrow(skeletonClose.stack.tile, BattleTutorialLogic.GetMessage("Tutorial.Ranged.5"));
				msg.right = true;
				// Ends once the user uses the default action on the close skeleton.
				yield return BattleTutorial.WaitForUser(BattleDecisionType.DefaultAction, skeletonClose.stack.tile, true);
				msg.Close();
			}
        }
    }
}
