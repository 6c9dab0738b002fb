/*
 * Base for spell-grid popups. It lays out one slot per spell name from a player provider, row by
 * row, wires the close button and hands each slot its spell plus the player's data for it. The
 * provider is Player.current until Setup supplies another, so Setup must run before configuration
 * to show a different player. Refresh reconfigures the slots already built, using fresh player
 * data.
 */
using BravelandOnline.Core;
using PPTech;
using UnityEngine;
using RalteNex;

namespace BravelandOnline
{
    public class SpellsHeroPopupBase : Popup
    {
        protected const int SpacingHeight = 130;
        protected const int SpacingWeight = 123;

        public Transform slots;
        public SpellsSlotBase slotPrototype;
        public PPButtonBase closeButton;

        IPlayerProvider _playerProvider;

        public int playerLevel => playerProvider.level;

        /// <summary>
        /// Falls back to the current player when Setup has not been called or was given null.
        /// </summary>
        public IPlayerProvider playerProvider => _playerProvider ?? Player.current;

        public void Setup(IPlayerProvider player)
        {
            _playerProvider = player;
        }

        protected void Refresh()
        {
            var childSlots = this.slots.GetComponentsInChildren<SpellsSlotBase>();
            for (int i = 0; i < childSlots.Length; i++)
            {
                var slot = childSlots[i];
                var spell = slot.spell;
                // A slot with no spell gets null data and skips the lookup.
                var data = spell ? this.playerProvider.GetAvailableSpell(spell.name) : null;
                slot.Configure(spell, data, this.playerProvider);
            }
        }

        protected override void OnConfigure()
        {
            closeButton.Tap = CloseHandler;
            ConfigureSlots();
        }

        protected virtual void ConfigureSlots()
        {
            var array = playerProvider.GetSpellNames();
            var rowCount = array.Length;
            Vector3 position = Vector3.zero;
            // Rows are stacked in 130 steps, centered on zero, with the last array row at the
            // bottom. With 3 rows, array[2] sits at y -130, array[1] at 0 and array[0] at 130.
            position.y = -65f * (float)(rowCount - 1);

            for (int i = array.Length - 1; i >= 0; i--)
            {
                var count = array[i].Length;
                // Each row is centered horizontally: with 3 slots the first starts at x -123, and
                // the slots land on -123, 0 and 123.
                position.x = -61.5f * (float)(count - 1);
                for (int j = 0; j < count; j++)
                {
                    var spellsSlotBase = Instantiate(slotPrototype);
                    Utilities.AttachTo(spellsSlotBase.transform, slots, position);
                    var spellData = playerProvider.GetAvailableSpell(array[i][j]);
                    var spell = Spell.Find(array[i][j]);
                    // The slot keeps this popup so its tap handler can close it.
                    spellsSlotBase.popup = this;
                    spellsSlotBase.Configure(spell, spellData, playerProvider);
                    position.x += 123f;
                }

                position.y += 130f;
            }
        }
    }
}
