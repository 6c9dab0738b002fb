/*
 * Lets the player pick a crafting category. Each child button under buttons closes this popup and
 * spawns a CraftItemsPopup for types[button.Index]. OpenCraftingCategory does the same from code
 * and returns the spawned popup.
 */
using BravelandOnline.Core;
using PPTech;
using UnityEngine;

namespace BravelandOnline {
	public class CraftPopup : Popup {
		public CraftItemsPopup craftItemsPopupPrototype;
		public CraftingRecipeType[] types;
		public Transform buttons;
		public PPButtonBase closeButton;

        protected override void OnConfigure () {
            for (int i = 0; i < buttons.childCount; i++) {
                var child = buttons.GetChild(i);
                var button = child.GetComponent<PPButtonBase>();
                button.Tap = OnButton;
            }
            closeButton.Tap = CloseHandler;
        }

		void OnButton (PPButtonBase button) {
			Close();

			var popup = (CraftItemsPopup)Spawn(craftItemsPopupPrototype);
			// Index selects the category, so types needs an entry for every button index.
			popup.type = types[button.Index];
		}
		
        public CraftItemsPopup OpenCraftingCategory(CraftingRecipeType type) {
            Close();

            var popup = (CraftItemsPopup)Spawn(craftItemsPopupPrototype);
            popup.type = type;

            return popup;
        }
	}
}
