/*
 * Scripted tutorial for casting a spell. It resolves the configured spell against the player's own
 * available spells and needs a tile the spell can target. It then guides the user through opening
 * the spell popup, selecting that spell and casting it on a tile. The nested states are yielded to
 * the tutorial runner and gate the battle's decision phases, cancelling unrelated input until the
 * expected step happens. Message keys take a faction suffix: Northern and Pirates have their own
 * texts, and any other faction uses the Knights texts.
 */
using System.Collections.Generic;
using UnityEngine;
using RalteNex;

namespace BravelandOnline
{
    public class SpellTutorial : BattleTutorialLogic
    {
		public const string SpellWizard = "Ice.Shard";
		public const string SpellPirates = "Courage.Cannon";
		public const string SpellKnights = "Courage.Cannon";
        /// <summary>
        /// Public and read first by Logic, which exits when it is missing; it is replaced by the
        /// matching instance from the player's spell list.
        /// </summary>
        public Spell spell;
        /// <summary>
        /// Holds the result of the latest FindTarget call.
        /// </summary>
        public FieldTile target;

        public override IEnumerator<BattleTutorialState> Logic()
        {
            if (!spell)
                yield break;

            bool found = false;
            var spells = scene.userPlayer.GetAvailableSpells();
            if (spells != null)
            {
                for (int i = 0; i < spells.Length; ++i)
                {
                    // Matched by name, so later checks and the rune cost come from the player's
                    // own spell instance.
                    if (spells[i].name == spell.name)
                    {
                        found = true;
                        spell = spells[i];
                        break;
                    }
                }
            }
            if (!found)
                yield break;

            // Checked before any message, so the tutorial never starts without a castable target.
            if (!FindTarget(out target))
                yield break;

            BattlePlayer player = scene.userPlayer as BattlePlayer;
            if (!player)
                yield break;

			// Waits until a player-side stack reaches its selection start.
			yield return new WaitForSelectState();
            yield return BattleTutorial.Wait(0.5f);

            Vector3 pos = scene.ui.rageButton.transform.position;
            var msg = (BattleTutorialMessageCorner)scene.ShowTutorialMessage(scene.tutorialMessageWaitPrototype, pos, BattleTutorialLogic.GetMessage("Tutorial.Spells.1"), null);
            msg.down = true;
            msg.right = true;
            yield return msg.WaitTutorial(3 * 60);
            msg = (BattleTutorialMessageCorner)scene.ShowTutorialMessage(scene.tutorialMessageWaitPrototype, pos, BattleTutorialLogic.GetMessage("Tutorial.Spells.2"), null);
            msg.down = true;
            msg.right = true;
            yield return msg.WaitTutorial(3 * 60);
            msg = (BattleTutorialMessageCorner)scene.ShowTutorialMessage(scene.tutorialMessageArrowPrototype, pos, BattleTutorialLogic.GetMessage("Tutorial.Spells.3"), null);
            msg.down = true;
            msg.right = true;
            // Every decision is cancelled until the spells popup opens, so the user can only
            // follow the arrow.
            yield return new WaitForOpenSpellsState();
            msg.Close();
            yield return BattleTutorial.Wait(0.5f);
            // Looks up the spell's slot in the now open popup; if none matches, pos becomes the
            // zero vector and the next messages appear there.
            GetSpellPosition(player, spell, out pos);
            string suffix;
			// Northern and Pirates get their own message keys; every other faction uses the
			// Knights keys.
			if (Core.Player.current.currentFaction.faction == CreatureFaction.Northern)
			{
				suffix = "Northern";
			}
			else if (Core.Player.current.currentFaction.faction == CreatureFaction.Pirates)
			{
				suffix = "Pirates";
			}
			else
			{
				suffix = "Knights";
			}
			string text = BattleTutorialLogic.GetMessage("Tutorial.Spells.4" + suffix);
            msg = (BattleTutorialMessageCorner)scene.ShowTutorialMessage(scene.tutorialMessageWaitPrototype, pos, text, null);
            yield return msg.WaitTutorial(3 * 60);
			text = BattleTutorialLogic.GetMessage("Tutorial.Spells.5" + suffix);
			// The fifth message takes the spell's rune cost as its first format argument.
			text = string.Format(text, spell.runeCost);
            msg = (BattleTutorialMessageArrow)scene.ShowTutorialMessage(scene.tutorialMessageArrowPrototype, pos, text, null);
            yield return new WaitForSpellSelectState() { spell = spell };
            msg.Close();
            // The target is searched again, since the field may have changed after the first
            // search; with no target, the final step is skipped.
            if (FindTarget(out target) && target != null)
            {
				text = BattleTutorialLogic.GetMessage("Tutorial.Spells.6" + suffix);
                msg = scene.ShowTutorialMessageArrow(target,
                    text, true);
                msg.right = true;
                msg.down = false;
                yield return BattleTutorial.WaitForUser(BattleDecisionType.SpellAction, target, true);
                msg.Close();
            }
        }

        private class WaitForSelectState : BattleTutorialState
        {
            /// <summary>
            /// Never reports done here; only the decision phases can end this wait.
            /// </summary>
            public override bool ProcessPhase(BattleScene scene, BattleTutorialPhase phase, out bool done)
            {
                done = false;
                return false;
            }
            public override bool ProcessDecisionPhase(BattleScene scene, BattleTutorialDecisionPhase phase, ref BattlePlayerDecision decision, out bool done)
            {
                // Done once the acting stack is on the player side at selection start; the
                // decision itself passes unchanged.
                done = scene.currentStack != null && scene.currentStack.player.side == PlayerSide.Player && phase == BattleTutorialDecisionPhase.SelectStart;
                return false;
            }
        }

        private class WaitForOpenSpellsState : BattleTutorialState
        {
            public override bool ProcessPhase(BattleScene scene, BattleTutorialPhase phase, out bool done)
            {
                done = false;
                return false;
            }
            public override bool ProcessDecisionPhase(BattleScene scene, BattleTutorialDecisionPhase phase, ref BattlePlayerDecision decision, out bool done)
            {
                // The popup start ends the wait; any decision before it is cancelled.
                if (phase == BattleTutorialDecisionPhase.SpecialPopupStart)
                {
                    done = true;
                    return false;
                }
                decision.cancel = true;
                done = false;
                return false;
            }
        }

        private class WaitForSpellSelectState : BattleTutorialState
        {
            public Spell spell;
            public override bool ProcessPhase(BattleScene scene, BattleTutorialPhase phase, out bool done)
            {
                done = false;
                return false;
            }
            /// <summary>
            /// At popup end, closing with any other action, or none, is cancelled. At a selection
            /// switch, the wait ends only for a spell action naming this spell; otherwise the
            /// switch is cancelled.
            /// </summary>
            public override bool ProcessDecisionPhase(BattleScene scene, BattleTutorialDecisionPhase phase, ref BattlePlayerDecision decision, out bool done)
            {
                if (phase == BattleTutorialDecisionPhase.SpecialPopupEnd)
                {
                    if (decision.action == null || decision.action.className != spell.name)
                    {
                        decision.cancel = true;
                    }
                    done = false;
                    return false;
                }
                else if (phase == BattleTutorialDecisionPhase.SelectSwitch)
                {
                    if (decision.type != BattleDecisionType.SpellAction || decision.action == null || decision.action.className != spell.name)
                    {
                        decision.cancel = true;
                        done = false;
                        return false;
                    }
                    done = true;
                    return false;
                }
                done = false;
                return false;
            }
        }

        /// <summary>
        /// Scans the slots under the current spells popup and returns the position of the first
        /// slot whose available spell has the same name.
        /// </summary>
        private bool GetSpellPosition(BattlePlayer player, Spell spell, out Vector3 pos)
        {            
            var slots = player.currentSpellsPopup.slots.GetComponentsInChildren<SpellsSlotBase>();
            for(int i = 0; i < slots.Length; ++i)
            {
                if (slots[i].spell != null)
                {
                    var availableSpell = player.spellProvider.GetAvailableSpell(slots[i].spell.name);
                    if (availableSpell != null && availableSpell.name == spell.name)
                    {
                        pos = slots[i].transform.position;
                        return true;
                    }
                }
            }
            pos = Vector3.zero;
            return false;
        }

        /// <summary>
        /// Refreshes the spell's state, then returns the first tile the spell can target, scanning
        /// every y for x = 0, then x = 1, and so on; it returns null and false when none fits.
        /// </summary>
        private bool FindTarget(out FieldTile tile)
        {
            var field = SingletonBehaviour<Field>.current;
            spell.UpdateState();
            for (int x = 0; x < field.tilesWidth; ++x)
                for (int y = 0; y < field.tilesHeight; ++y)
                {
                    var fieldTile = field.tiles[x, y];
                    if (fieldTile != null && spell.CanTarget(fieldTile, false))
                    {
                        tile = fieldTile;
                        return true;
                    }
                }
            tile = null;
            return false;
        }
    }
}
