/*
 * Army screen for choosing the player's squad. OnConfigure wires the close button, the slot taps
 * and the faction creature taps, then calls Refresh, which rebuilds every slot and list entry from
 * the player's current data. A tap changes the squad through Player and then calls Refresh again.
 * Closing saves the player, but only when the squad has at least one unit.
 */
using System.Collections.Generic;
using BravelandOnline.Core;
using RalteNex;

namespace BravelandOnline
{
    // The army screen: the squad (a tap on a slot takes its creature out) and the creatures of the player's
    // faction (a tap on one the player has puts it into the squad). It doesn't close on an empty squad.
    public class ArmySelectPopup : Popup
    {
        public PPButtonBase closeButton;
        public ArmySelectUnit[] squad;
        public ArmySelectFactionUnit[] units;

        protected override void OnConfigure()
        {
            closeButton.Tap = OnCloseTap;
            foreach (ArmySelectUnit slot in squad)
                slot.selected = OnSquadTap;
            foreach (ArmySelectFactionUnit unit in units)
                unit.selected = OnUnitTap;
            Refresh();
        }

        /// <summary>
        /// Fills the slots first, because the faction list receives the picked array to mark what
        /// is already in the squad.
        /// </summary>
        void Refresh()
        {
            Player player = Player.current;
            CreatureMetadata[] picked = new CreatureMetadata[squad.Length];
            for (int i = 0; i < squad.Length; i++)
            {
                PlayerUnitData data = player.GetPickedUnit(i);
                picked[i] = data != null ? CreatureMetadata.Find(data.name) : null;
                squad[i].Set(picked[i]);
                // Set has already cleared the count, so only occupied slots get their amount and
                // label back.
                if (data != null)
                {
                    squad[i].count = data.amount;
                    squad[i].countLabel.text = data.GetAmountLabel();
                }
            }

            CreatureFaction faction = player.currentFaction.faction;
            // Unlocked creatures of the current faction, ordered by factionOrder. List entries
            // past the end of this list are cleared with null.
            List<CreatureMetadata> creatures = CreatureMetadata.FindFilterSortUnlocked(c => c.faction == faction, (a, b) => a.factionOrder - b.factionOrder);
            for (int i = 0; i < units.Length; i++)
                units[i].Set(i < creatures.Count ? creatures[i] : null, picked);
        }

        void OnSquadTap(ArmySelectUnit slot)
        {
            // Taps on an empty slot do nothing.
            if (!slot.creature)
                return;
            Player.current.RemoveUnitFromSquad(slot.creature.className);
            Refresh();
        }

        void OnUnitTap(ArmySelectFactionUnit unit)
        {
            // Redraws only if the player accepted the creature. A refused add leaves the screen as
            // it was.
            if (Player.current.AddUnitToSquad(unit.creature))
                Refresh();
        }

        void OnCloseTap(PPButtonBase b)
        {
            if (Player.current.GetPickedUnitCount() == 0)
            {
                AlertPopup.Create(Localization.GetMessage("ArmySelectPopup.EmptyPreset"));
                return;
            }
            // Saves before closing, so squad edits are kept only when the player leaves with a
            // non-empty squad.
            Player.current.Save(false);
            Close();
        }
    }
}
