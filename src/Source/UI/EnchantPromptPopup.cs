/*
 * Prompt popup that shows an item's first two attribute icons with their upgrade bonuses beside
 * the message. Create reads attributes[0] and attributes[1], so the item must have at least two.
 */
using PPTech;
using BravelandOnline.Core;
using UnityEngine;

public class EnchantPromptPopup : PromptPopup {
    [SerializeField]
    PPSprite leftSprite;
    [SerializeField]
    TextMesh leftText;
    [SerializeField]
    PPSprite rightSprite;
    [SerializeField]
    TextMesh rightText;

    /// <summary>
    /// Indexed by the integer value of an attribute, so this order must match that enum.
    /// </summary>
    string[] attributes = new string[] { "archers", "defenders", "mages", "warriors" };
    string bundleText = "icon_leadership_";

    #region Interface

    public static EnchantPromptPopup Create(string message, PlayerItemData item) {
        var popup = (EnchantPromptPopup)Spawn(Resources.Load<EnchantPromptPopup>("Prefabs/EnchantPromptPopup"));

        popup.leftSprite.Play(popup.bundleText + popup.attributes[(int)item.item.attributes[0].attribute]);
        popup.rightSprite.Play(popup.bundleText + popup.attributes[(int)item.item.attributes[1].attribute]);

        // The upgrade delta at the item's current level, shown with a "+" prefix.
        popup.leftText.text = "+" + item.item.attributes[0].GetUpgradeDelta(item.level).ToString();
        popup.rightText.text = "+" + item.item.attributes[1].GetUpgradeDelta(item.level).ToString();

        popup.message = message;

        return popup;
    }
    #endregion Interface
}
