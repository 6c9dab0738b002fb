/*
 * Lays out one slot for each unlocked creature of the player's current faction in two centered
 * rows, and wires the navigation buttons. The top row takes half the units rounded down and the
 * bottom row takes the rest. For example, 7 units give 3 on top starting at -1 spacing width and 4
 * below starting at -1.5. With a single unit the top row is empty. The popup closes itself when
 * the player's craft popup event fires, and OnDestroy removes that listener.
 */
using BravelandOnline.Core;
using UnityEngine;
using RalteNex;

namespace BravelandOnline
{
    public class StorePopup : Popup
    {
        public PPSpriteButton closeButton;
        public PPSpriteButton refillButton;
        public PPSpriteButton squadButton;

        public Transform slotsUp;
        public Transform slotsDown;

        public int slotSpacingWidth;
        public StoreUnitSlot slotPrototype;

        protected override void OnConfigure()
        {
            var pos = Vector3.zero;
            pos.z = -1f;

            var units = CreatureMetadata.GetUnlockedFromFactionOrdered(Player.current.currentFaction.faction);
            var unitsUp = units.Count/2;
            var unitsDown = units.Count - unitsUp;
            // Each row starts half its total width to the left, so 3 slots at spacing 100 sit at
            // -100, 0 and 100.
            pos.x = -0.5f*slotSpacingWidth*(unitsUp - 1);

            // Setup first row
            for (var i = 0; i < unitsUp; ++i)
            {
                var unitSlot1 = (StoreUnitSlot)Instantiate(slotPrototype);
                unitSlot1.transform.AttachTo(slotsUp, pos);

                unitSlot1.Configure(units[i], this);
                pos.x += slotSpacingWidth;
            }

            pos.x = -0.5f*slotSpacingWidth*(unitsDown - 1);

            // Second row
            for (var i = unitsUp; i < units.Count; ++i)
            {
                var unitSlot1 = (StoreUnitSlot)Instantiate(slotPrototype);
                unitSlot1.transform.AttachTo(slotsDown, pos);

                unitSlot1.Configure(units[i], this);
                pos.x += slotSpacingWidth;
            }

            closeButton.Tap = CloseHandler;
            // Both the squad and refill buttons close this popup and open the popup found on the
            // object the button references.
            squadButton.Tap = b =>
            {
                Close();
                Spawn(b.ObjectReference.GetComponent<Popup>());
            };
            refillButton.Tap = b =>
            {
                Close();
                Spawn(b.ObjectReference.GetComponent<Popup>());
            };

            Player.current.onCraftPopupOpen.AddListener(OnCraftPopupOpen);
        }

        private void OnCraftPopupOpen(Player player)
        {
            Close();
        }

        protected override void OnDestroy()
        {
            Player.current.onCraftPopupOpen.RemoveListener(OnCraftPopupOpen);
            base.OnDestroy();
        }
    }
}
