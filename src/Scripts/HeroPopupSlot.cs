/*
 * Draws one equipment slot button in the hero popup. An equipped item shows its icon on a glass
 * button; an empty slot, or any slot of a bot, shows that slot type's placeholder sprite. The
 * owning popup decides the star and level display and whether the button is enabled.
 */
using System;
using BravelandOnline.Core;
using UnityEngine;

public class HeroPopupSlot : MonoBehaviour {
    /// <summary>
    /// Indexed by (int)slot, so slot values must fall in 0..5 in this order.
    /// </summary>
    private static readonly string[] itemSprites = {
        "button_sword",
        "button_armour",
        "button_belt",
        "hero_shoes_button",
        "button_amulet",
        "button_ring"
    };

    public PPOpacityController opacityController;
    public PPSprite buttonImage;
    public PPSpriteButton button;
    public ParticleReference isNewImage;
    public PPSprite itemImage;
    public PPSprite starImage;
    public PPTextMesh levelLabel;

    [NonSerialized] public PlayerItemSlot slot;

    private bool _active;

    private HeroPopup _popup;

    /// <summary>
    /// Links this slot's opacity controller to the popup's, which WaitForItems fades to zero.
    /// </summary>
    public void Configure(PlayerItemSlot slot, PPOpacityController controller, HeroPopup popup) {
        _popup = popup;
        opacityController.opacityController = controller;

        this.slot = slot;
    }

    public void Refresh() {
        Player player = Player.current;
        if (_active) {
            RefreshNew(player);
        }

        IPlayerItemData itemData = _popup ? _popup.GetEquippedItem(slot) : null;
        _popup.SetSlotImageStars(itemData, starImage, levelLabel);


        string buttonSprite;
        if (itemData != null && !_popup.isBot) {
            itemImage.ChangeBundle(itemData.item.iconBundle);
            itemImage.Play(itemData.item.GetIconSprite(itemData));
            buttonSprite = "button_glass";
        } else {
            itemImage.Play(null);
            starImage.Play(null);
            levelLabel.text = string.Empty;
            buttonSprite = itemSprites[(int) slot];
        }

        buttonImage.Play(buttonSprite);

        // Pressed and hover sprites are the base name plus "_tap" and "_hover", for example
        // "button_glass_tap".
        button.NormalState = buttonSprite;
        button.PressedState = buttonSprite + "_tap";
        button.HoverState = buttonSprite + "_hover";
        // Called last so the popup's rule for enabling the button is applied after the sprites are
        // set.
        _popup.SetButtonSlot(button, slot);
    }

    /// <summary>
    /// After activation, each Refresh also updates the new-item marker.
    /// </summary>
    public void Activate() {
        _active = true;

        RefreshNew(Player.current);
    }

    private void RefreshNew(Player player) {
        bool isNew = false;
        if (isNew) {
            isNewImage.Play();
        } else {
            isNewImage.Stop();
        }
    }
}
