/*
 * Shows one faction tab for army selection. Configure stores the faction and plays its portrait.
 * Select then switches between a raised selected look and a deselected look, and the deselected
 * tap depends on the player's standing with the faction: owned factions report back through
 * selected, factions not unlocked show a lock, and factions that are unlocked but not owned are
 * dimmed and explain when they open.
 */
using BravelandOnline.Core;
using RalteNex;
using System;
using UnityEngine;

namespace BravelandOnline
{
    public class ArmySelectFactionTab : MonoBehaviour
    {
        public PPOpacityController opacityController;
        public PPButtonBase button;
        public PPSprite image;
        public PPSprite body;

        public Action<ArmySelectFactionTab> selected;

        public CreatureFaction faction { get; private set; }

        /// <summary>
        /// Indexed by the faction's integer value, so every CreatureFaction value needs a matching
        /// slot; slot 0 holds no portrait name.
        /// </summary>
        static readonly string[] portraits = new string[] { string.Empty,
            "portrait_4", "portrait_6", "portrait_2", "portrait_3", "portrait_7", "portrait_5", "portrait_1", "portrait_8", "portrait_9", "portrait_10" };

        public void Configure(CreatureFaction faction)
        {
            this.faction = faction;
            this.image.Play(portraits[(int)faction]);
        }

        public void Select(bool select)
        {
            if (select)
            {
                image.offset = new Vector2(0, -3);
                body.opacity = 1f;
                // Clearing the tap stops a second tap on the already selected tab from raising
                // selected again.
                button.Tap = null;

                return;
            }

            body.opacity = 0f;
            image.offset = Vector2.zero;

            var faction_data = GlobalSingleton<Player>.current.GetFaction(this.faction);
            if (faction_data != null)
            {
                button.Tap = OnTap;
                return;
            }

            if (!Tables.IsFactionUnlockedForPlayer(this.faction))
            {
                image.Play("lock");

                button.Tap = OnTapLocked;
            }
            else
            {
                image.opacity = .5f;

                button.Tap = OnTapUnavailable;
            }
        }

        void OnTap(PPButtonBase button)
        {
            if (selected != null)
                selected(this);
        }

        void OnTapUnavailable(PPButtonBase b)
        {
            AlertPopup.Create(string.Format(Localization.GetMessage("ArmySelectFactionTab.WillOpen"),
                Tables.Factions[(int)faction].GetTitleNominative(), Tables.Factions[(int)faction].MinLevel));
        }
        void OnTapLocked(PPButtonBase b) { }
    }
}
