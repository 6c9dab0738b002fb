/*
 * Draws one item row for the hero items popup and switches its look between buy, upgrade and maxed
 * states. Configure binds the Item, loads the player's data for it (null when unowned), fills
 * icon, title, description, level requirement and currency icons, takes layout snapshots, builds
 * star sprites for items with up to five levels, and then calls Refresh. Refresh rebuilds the
 * attribute icons and picks the state from itemData and its level. The owning popup sets the
 * buttons' Tap handlers for item and sell taps, and through Accept decides which row looks
 * equipped.
 */
using BravelandOnline.Core;
using System.Collections.Generic;
using RalteNex;
using UnityEngine;

public class HeroItemsPopupItem : MonoBehaviour
{
    public ParticleReference isNewImage;
    public PPSprite isAcceptedImage;
    public PPSprite itemImage;
    public PPSprite overlay;
    public PPTextMesh title;
    public PPTextMesh description;
    public HeroItemsPopupAttribute attributePrototype;
    public Transform attributeContainer;
    public float attributeSpacing;
    [PPSpriteProperty("@overlay")]
    public string selectedOverlaySprite;
    public PPOpacityController opacityController;
    public PPButtonBase itemButton;
    public PPButtonBase iconButton;
    public PPButtonBase sellButton;
    public PPTextMesh minLevelText;
    public Color diamondColor;

    public PPButtonBase hintButton;

    #region Cost sprites.
    public PPOpacityController buyOpacity;
    public PPHorizontalLayout buyLayout;
    public PPSprite buyIcon;
    public PPTextMesh buyCost;
    public PPTextMesh buyMinLevel;
    #endregion Cost sprites.

    #region Upgrade sprites.
    public PPOpacityController upgradeOpacity;
    public PPHorizontalLayout upgradeLayout;
    public PPSprite upgradeIcon;
    public PPOpacityController upgradeOpacityStars;
    public PPTextMesh upgradeLevels;
    public PPTextMesh upgradeCost;
    public Transform upgradeStars;
    public PPTextMesh upgradeMinLevel;
    #endregion Upgrade sprites.

    #region Done sprites.
    public PPOpacityController doneOpacity;
    public Transform doneStars;
    #endregion Done sprites.

    /// <summary>
    /// Runtime-only data: item is the definition; itemData is the player's copy and is null while
    /// the item is not owned.
    /// </summary>
    [System.NonSerialized]
    public Item item;
    [System.NonSerialized]
    public PlayerItemData itemData;
    [System.NonSerialized]
    public bool isNew;

    public PPOpacityController buyCostOpacity;
    public PPOpacityController upgradeCostOpacity;

    /// <summary>
    /// Captured once in Configure and passed back to LayoutCenter in each Refresh that shows a
    /// cost.
    /// </summary>
    private float[] _buyLayout;
    private float[] _upgradeLayout;

    public void Configure(Item item)
    {
        this.item = item;

        itemData = Player.current.GetItem(item);
        isNew = false;

        if (isNew)
            isNewImage.Play();

        // The "level/max" star counter stays hidden unless the item has more than five levels.
        this.upgradeOpacityStars.opacity = 0f;

        itemImage.ChangeBundle(item.iconBundle);
        itemImage.Play(item.GetIconSprite(itemData, -1));
        title.text = item.GetTitle(itemData, -1);
        
        if (item.costCurrency == ItemCostCurrency.Diamonds)
        {
            title.color = diamondColor;
        }
        
        // Unowned items describe their effects at level 0.
        description.text = item.GetDescriptionItemEffects(itemData != null ? itemData.level : 0, false);

        iconButton.Tap = OnIconButtonTap;
        hintButton.IsEnabled = this.item.hasHint;
        hintButton.Tap = ShowHint;
        
        // Shown only for items requiring a level above 1, and drawn in dark red while the player
        // is below that level.
        if (minLevelText && item.minLevel > 1)
        {
            minLevelText.opacity = 1;
            if (Player.current.level < item.minLevel)
            {
                minLevelText.color = new Color32(136, 0, 0, 255);
                minLevelText.text = RalteNex.Localization.GetMessageFormat("Hero.MinLevelRequiredShort", item.minLevel.ToString());
            }
            else
            {
                minLevelText.text = RalteNex.Localization.GetMessageFormat("Hero.LevelRequiredShort", item.minLevel.ToString());
            }
        }


        if (item.costCurrency == ItemCostCurrency.Diamonds) {
            //если предмет продается за кристаллы то и анимация у затратов - кристаллы
            buyIcon.Play("diamond_small");
            upgradeIcon.Play("diamond_small");
        }

        // Taken after the diamond icons are set, so the snapshot includes them.
        _buyLayout = buyLayout.Snapshot();
        _upgradeLayout = upgradeLayout.Snapshot();

        // Centers the stars at 18-unit spacing: with 3 levels the first star starts 18 units left
        // (9 × 2), giving −18, 0 and +18. Each call adds new star objects.
        if (item.upgradeLevels <= 5)
        {
            var upgradeOffset = upgradeStars.position;
            upgradeOffset.x -= 9 * (item.upgradeLevels - 1);

            var donePosition = doneStars.position;
            donePosition.x -= 9 * (item.upgradeLevels - 1);

            for (var i = 0; i < item.upgradeLevels; ++i)
            {
                var starObject = new GameObject("Star");
                starObject.layer = this.gameObject.layer;
                var transform = starObject.transform;

                transform.position = upgradeOffset;
                // Setting parent keeps the world position set just above.
                transform.parent = upgradeStars;
                transform.SetSiblingIndex(i);

                var upgradeStar = starObject.AddComponent<PPSprite>();
                // Upgrade stars get no start sprite; Refresh plays full or empty on them. Done
                // stars always show full.
                upgradeStar.opacityController = upgradeOpacity;
                upgradeStar.spriteBundle = buyIcon.spriteBundle;
                upgradeOffset.x += 18;

                starObject = new GameObject("Star");
                starObject.layer = this.gameObject.layer;
                transform = starObject.transform;

                transform.position = donePosition;
                transform.parent = doneStars;
                transform.SetSiblingIndex(i);

                var doneStar = starObject.AddComponent<PPSprite>();
                doneStar.opacityController = doneOpacity;
                doneStar.spriteBundle = buyIcon.spriteBundle;
                doneStar.startSprite = "star_full";
                donePosition.x += 18;
            }
        }
        else {upgradeOpacityStars.opacity = 1f; }

        Refresh();
    }

    public void Refresh()
    {
        // Removes the previous icons, so refreshing after an upgrade does not stack them.
        for (var i = attributeContainer.childCount - 1; i >= 0; --i)
            Destroy(attributeContainer.GetChild(i).gameObject);

        List<ItemAttributeIcon> list = new List<ItemAttributeIcon>();
        item.FillAttributeIcons(list, itemData, -1);

        if (list.Count > 0)
        {
            var extraOffset = 0f;

            for (var i = 0; i < list.Count - 1; ++i)
                extraOffset += list[i].extraOffset;

            var offset = Vector3.zero;
            // Start x is half the spacing span plus the extra offsets of all icons but the last.
            // Example: 3 icons, spacing 20, extra offsets 0, 4, 0 give −24, then −4, then 20.
            offset.x -= 0.5f * attributeSpacing * (list.Count - 1) + extraOffset;

            for (var i = 0; i < list.Count; ++i)
            {
                var icon = list[i];
                var attribute = Instantiate<HeroItemsPopupAttribute>(attributePrototype);

                attribute.transform.parent = attributeContainer;
                attribute.transform.localPosition = offset;
                attribute.Configure(icon.icon, icon.value);
                attribute.opacityController.opacityController = opacityController;
                attribute.gameObject.SetActive(true);

                offset.x += attributeSpacing + icon.extraOffset;
            }
        }


        // Input is enabled on every refresh and turned off only in the maxed state.
        sellButton.ShouldReceiveInput = true;
        description.text = item.GetDescriptionItemEffects((itemData != null) ? itemData.level : 0, false);

        // No player data means the buy state; owned and below upgradeLevels means the upgrade
        // state; otherwise the maxed state.
        if (itemData == null)
        {
            buyOpacity.opacity = 1f;
            upgradeOpacity.opacity = 0f;
            doneOpacity.opacity = 0f;

            if (Player.current.level >= item.minLevel)
            {
                buyCostOpacity.opacity = 1;
                buyMinLevel.opacity = 0;
                
                buyCost.text = item.cost.ToString();
                buyLayout.LayoutCenter(_buyLayout);
            }
            else {
                buyCostOpacity.opacity = 0;
                buyMinLevel.opacity = 1;
                buyMinLevel.text = string.Format(Localization.GetMessage("Hero.MinLevelRequiredShort"), item.minLevel.ToString());
            }
        }
        else if (itemData.level < item.upgradeLevels)
        {
            buyOpacity.opacity = 0f;
            upgradeOpacity.opacity = 1f;
            doneOpacity.opacity = 0f;

            // This is the same required level that the popup checks before it starts an upgrade.
            var minLevelItem = itemData.GetUpgradeLevel();            

            if (Player.current.level >= minLevelItem)
            {
                upgradeCostOpacity.opacity = 1;
                upgradeMinLevel.opacity = 0;

                upgradeCost.text = itemData.GetUpgradeCost().ToString();
                upgradeLayout.LayoutCenter(_upgradeLayout);
            }
            else
            {
                upgradeCostOpacity.opacity = 0;
                upgradeMinLevel.opacity = 1;
                upgradeMinLevel.text = string.Format(Localization.GetMessage("Hero.MinLevelRequiredShort"), minLevelItem.ToString());
            }


            // Tiered items are upgraded in the enchant popup, so their upgrade group moves to
            // local y −12 and the cost stays hidden.
            if (item.tier != default(ItemTier))
            {
                var uot = upgradeOpacity.transform;
                uot.localPosition = new Vector3(uot.localPosition.x, -12f, uot.localPosition.z);
                upgradeCostOpacity.opacity = 0f;
            }

            if (item.upgradeLevels <= 5)
            {
                for (var i = upgradeStars.childCount - 1; i >= 0; --i)
                {
                    // Child i is full when level > i; at level 2 of 5, children 0 and 1 are full
                    // and 2 to 4 are empty. This relies on the stars built in Configure being the
                    // only children.
                    upgradeStars.GetChild(i).GetComponent<PPSprite>().Play((itemData.level > i) ? "star_full" : "star_empty");
                }
            }
            else
            {
                upgradeLevels.text = string.Format("{0}/{1}", itemData.level, item.upgradeLevels);
            }
        }
        else
        {
            buyOpacity.opacity = 0f;
            upgradeOpacity.opacity = 0f;
            doneOpacity.opacity = 1f;
            // Maxed rows ignore sell taps, so no upgrade can start from them.
            sellButton.ShouldReceiveInput = false;
            upgradeLevels.text = string.Format("{0}/{1}", itemData.level, item.upgradeLevels);
        }
    }

    /// <summary>
    /// Changes only the look; equipping is done by the popup.
    /// </summary>
    public void Accept(bool accept)
    {
        isAcceptedImage.opacity = accept ? 1f : 0f;
        overlay.Play(accept ? selectedOverlaySprite : overlay.startSprite);
    }

    private void OnIconButtonTap(PPButtonBase button)
    {
        // Forwards the tap as itemButton, so the handler can still recover this row from that
        // button's ComponentReference.
        if (itemButton.Tap != null)
            itemButton.Tap(itemButton);
    }

    private void ShowHint(PPButtonBase b)
    {
        item.ShowHint(itemData);
    }
}
