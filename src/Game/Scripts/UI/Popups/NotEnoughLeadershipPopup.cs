/*
 * Offers ways to raise leadership for a creature profession by improving the equipment slot tied
 * to it. Spawn loads the prefab and records the profession, and OnConfigure maps it to an icon and
 * slot: Archer to Belt, Defender to Armor, Mage to Boots, Warrior to Weapon. If that slot is empty
 * or its item is at max level, the upgrade option is hidden and the create button is recentered.
 * Create opens a crafting popup for the matching recipe type, and upgrade opens the hero items
 * popup on that slot; both then close this popup.
 */
using UnityEngine;
using RalteNex;

namespace BravelandOnline
{
    public class NotEnoughLeadershipPopup : Popup
    {
        public PPButtonBase closeButton;
        public PPButtonBase createButton;
        public PPButtonBase upgradeButton;
        public PPSprite professionIcon;
        
        public CraftItemsPopup craftItemsPopupPrototype;
        public HeroItemsPopup heroItemsPopupPrototype;
        
        public PPTextMesh eitherText;
        public PPSprite buttonFrame;
        public PPSprite buttonFrame2;

		/// <summary>
		/// Set by Spawn rather than stored in the prefab, so Unity serialization skips it.
		/// </summary>
		[System.NonSerialized]
		public CreatureProfession creatureProfession;

        /// <summary>
        /// The cast requires the prefab's Popup component to be this type. OnConfigure sees the
        /// profession only if it runs after the assignment below.
        /// </summary>
        public static NotEnoughLeadershipPopup Spawn(CreatureProfession profession)
        {
            NotEnoughLeadershipPopup bp = (NotEnoughLeadershipPopup)Popup.Spawn(Resources.Load<Popup>("Prefabs/NotEnoughLeadershipPopup"));
            bp.creatureProfession = profession;
            return bp;
        }

        protected override void OnConfigure()
        {
            // Professions not listed below keep the Weapon slot and an unchanged icon.
            Core.PlayerItemSlot slot = Core.PlayerItemSlot.Weapon;

            switch (creatureProfession)
            {
                case CreatureProfession.Archer:
                    professionIcon.startSprite = "icon_leadership_archers";
                    slot = Core.PlayerItemSlot.Belt;
                    break;
                case CreatureProfession.Defender:
                    professionIcon.startSprite = "icon_leadership_defenders";
                    slot = Core.PlayerItemSlot.Armor;
                    break;
                case CreatureProfession.Mage:
                    professionIcon.startSprite = "icon_leadership_mages";
                    slot = Core.PlayerItemSlot.Boots;
                    break;
                case CreatureProfession.Warrior:
                    professionIcon.startSprite = "icon_leadership_warriors";
                    slot = Core.PlayerItemSlot.Weapon;
                    break;
            }

            Core.PlayerItemData itemData = GlobalSingleton<Core.Player>.current.GetEquippedItem(slot);
            // The null check runs first, so an empty slot never reaches itemData.level.
            if (itemData==null || itemData.level>= itemData.item.GetMaxLevelUpdate())
            {
                upgradeButton.gameObject.SetActive(false);
                eitherText.gameObject.SetActive(false);
                buttonFrame.gameObject.SetActive(false);
                // With the upgrade option hidden, x = 0 centers the create button and its frame
                // moves to x = -2.
                createButton.transform.localPosition = new Vector3(0, createButton.transform.localPosition.y, createButton.transform.localPosition.z);
                buttonFrame2.transform.localPosition = new Vector3(-2, buttonFrame2.transform.localPosition.y, buttonFrame2.transform.localPosition.z);
            }
            

            closeButton.Tap = (PPButtonBase b) =>
            {
                Close();
            };

            // Unlisted professions fall back to the Weapon recipe type; the type is assigned after
            // the crafting popup is spawned.
            createButton.Tap = (PPButtonBase b) =>
            {
                CraftingRecipeType craftingRecipeType = CraftingRecipeType.Weapon;
                switch (creatureProfession)
                {
                    case CreatureProfession.Archer:
                        craftingRecipeType = CraftingRecipeType.Belt;
                        break;
                    case CreatureProfession.Defender:
                        craftingRecipeType = CraftingRecipeType.Armor;
                        break;
                    case CreatureProfession.Mage:
                        craftingRecipeType = CraftingRecipeType.Boots;
                        break;
                    case CreatureProfession.Warrior:
                        craftingRecipeType = CraftingRecipeType.Weapon;
                        break;
                }
                
                CraftItemsPopup cip = (CraftItemsPopup)Popup.Spawn(craftItemsPopupPrototype);
                cip.type = craftingRecipeType;
                this.Close();
            };

            // Recomputes the mapping at tap time and writes it into the captured local slot before
            // passing it to the hero items popup.
            upgradeButton.Tap = (PPButtonBase b) =>
            {
                slot = Core.PlayerItemSlot.Weapon;
                switch (creatureProfession)
                {
                    case CreatureProfession.Archer:
                        slot = Core.PlayerItemSlot.Belt;
                        break;
                    case CreatureProfession.Defender:
                        slot = Core.PlayerItemSlot.Armor;
                        break;
                    case CreatureProfession.Mage:
                        slot = Core.PlayerItemSlot.Boots;
                        break;
                    case CreatureProfession.Warrior:
                        slot = Core.PlayerItemSlot.Weapon;
                        break;
                }

                HeroItemsPopup hip = (HeroItemsPopup)Popup.Spawn(heroItemsPopupPrototype);
                hip.slot = slot;
                this.Close();
            };
        }
    }
}
