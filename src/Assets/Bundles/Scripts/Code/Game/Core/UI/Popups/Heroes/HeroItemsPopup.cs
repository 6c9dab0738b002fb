/*
 * Lists the player's items for one equipment slot, lets the player equip, unequip and upgrade
 * them, and pages the list through a fixed set of on-screen containers. OnConfigure builds one
 * HeroItemsPopupItem row for each item in the slot whose player amount is nonzero, marks the
 * equipped one, and routes the rows' button taps back to this popup. OrganizeItems moves the
 * visible window of rows, starting at _startIndex, into itemContainers and hides the rest. A
 * listener on the player's onItemUpgraded event, added in OnConfigure and removed in OnDestroy,
 * refreshes rows after upgrades. Upgrades run as a coroutine that either opens an enchant popup or
 * asks for confirmation and spends gold or diamonds.
 */
using BravelandOnline;
using BravelandOnline.Core;
using System.Collections;
using System.Collections.Generic;
using RalteNex;
using UnityEngine;

public class HeroItemsPopup : Popup
{
    public HeroItemsPopupItem itemPrototype;
    public Transform[] itemContainers;
    public PPButtonBase okButton;
    public Transform itemsParent;
    public PPButtonBase upButton;
    public PPButtonBase downButton;
    public HeroItemsEnchantPopup enchantPopupPrototype;

    /// <summary>
    /// Not serialized, so code must assign it before OnConfigure runs; it selects both the rows to
    /// list and the slot written by SetEquippedItem.
    /// </summary>
    [System.NonSerialized]
    public PlayerItemSlot slot;

    /// <summary>
    /// Row currently shown as equipped, or null when nothing in the slot is equipped; every switch
    /// un-accepts the previous row first, so at most one row is accepted.
    /// </summary>
    protected HeroItemsPopupItem _acceptedItem;
    protected List<HeroItemsPopupItem> _items;
    /// <summary>
    /// Index in _items of the row placed in the first container; OrganizeItems keeps it between 0
    /// and the last start that still fills every container.
    /// </summary>
    protected int _startIndex;

    #region Popup implementation

    protected override void OnPreConfigure()
    {
        transform.localPosition = new Vector3(transform.localPosition.x, -10f, transform.localPosition.z);
    }

    protected override void OnConfigure()
    {
        var player = Player.current;
        var equipped = player.GetEquippedItem(slot);
        // Null when the slot is empty, and then no row is marked as accepted.
        var equippedClassName = equipped?.item.className;

        var items = Item.FindFilterSort(
            (x) => {
                // Keeps only items for this slot that the player holds with a nonzero amount.
                if (x == null || (x.slot != slot)) return false;
                var item = Player.current.GetItem(x);
                return (item != null) && (item.amount != 0);
            },
            (a, b) => {
                // Each term orders descending: bool CompareTo puts owned items before unowned
                // ones, then higher minLevel first, then higher costCurrency value first;
                // Utilities.IfZero combines the terms in that nesting.
                var ownedA = Player.current.HasItem(a);
                var ownedB = Player.current.HasItem(b);

                return Utilities.IfZero(
                    Utilities.IfZero(ownedB.CompareTo(ownedA), b.minLevel.CompareTo(a.minLevel)),
                    (int)b.costCurrency - (int)a.costCurrency
                );
            }
        );

        _items = new List<HeroItemsPopupItem>(items.Count);

        for (var i = 0; i < items.Count; ++i) {
            var item = items[i];
            // The row's opacity controller is chained to the popup's, so rows fade with the popup.
            var itemObject = Instantiate<HeroItemsPopupItem>(itemPrototype);

            itemObject.transform.parent = itemsParent;
            itemObject.opacityController.opacityController = opacityController;
            itemObject.Configure(item);

            // If several rows share the equipped class name, each one un-accepts the one before
            // it, and the last one stays accepted.
            if (item.className == equippedClassName) {
                if (_acceptedItem != null) _acceptedItem.Accept(false);

                _acceptedItem = itemObject;
                _acceptedItem.Accept(true);
            }

            // Both taps arrive here with the row's button, and the handlers recover the row
            // through the button's ComponentReference.
            itemObject.itemButton.Tap = OnItemTap;
            itemObject.sellButton.Tap = OnItemSell;
            itemObject.gameObject.SetActive(true);
            _items.Add(itemObject);
        }

        OrganizeItems();

        // Refreshes the matching row after any upgrade, including upgrades finished from the
        // enchant popup or the gold shop callback.
        player.onItemUpgraded.AddListener(OnItemUpgraded);
    }

    protected override void OnOpen()
    {
        // Scrolling uses one handler for both buttons; the direction comes from each button's
        // Index.
        okButton.Tap = CloseHandler;
        upButton.Tap = OnScrollTap;
        downButton.Tap = OnScrollTap;
    }

    protected override void OnDestroy()
    {
        // Detaches the listener added in OnConfigure, so the player's event no longer calls into
        // this popup after it is destroyed.
        Player.current.onItemUpgraded.RemoveListener(OnItemUpgraded);

        base.OnDestroy();
    }

    #endregion Popup implementation

    #region Logic

    private void OrganizeItems()
    {
        // k is the largest valid start. Example: 7 rows and 4 containers give k = 3, so
        // _startIndex stays in 0..3, up is enabled above 0 and down below 3.
        var k = Mathf.Max(0, _items.Count - itemContainers.Length);
        _startIndex = Mathf.Clamp(_startIndex, 0, k);
        upButton.IsEnabled = (_startIndex > 0);
        downButton.IsEnabled = (_startIndex < k);

        for (var i = 0; i < _items.Count; ++i) {
            var item = _items[i];
            // Row i goes into container i - _startIndex; with _startIndex 2, rows 2 to 5 fill
            // containers 0 to 3.
            var index = i - _startIndex;

            if (index >= 0 && index < itemContainers.Length) {
                item.transform.parent = itemContainers[index];
                item.transform.localPosition = Vector3.zero;
                item.opacityController.opacity = 1f;
            } else {
                item.transform.parent = itemsParent;
                item.opacityController.opacity = 0f;
            }
        }
    }

    private void OnScrollTap(PPButtonBase button)
    {
        // OrganizeItems clamps the new start, so a step past either end is pulled back.
        _startIndex += button.Index;
        OrganizeItems();
    }

    private void OnItemUpgraded(Player player, PlayerItemData item)
    {
        for (var i = 0; i < _items.Count; ++i) {
            var popupItem = _items[i];

            // The Unity object check skips rows that have been destroyed; rows match on their
            // itemData.
            if (popupItem && (popupItem.itemData == item)) {
                popupItem.Refresh();
            }
        }
    }

    /// <summary>
    /// Invoked when a player tries to accept an item.
    /// </summary>
    private void OnItemTap(PPButtonBase button)
    {
        // Unowned rows have null itemData and cannot be equipped.
        HeroItemsPopupItem popupItem = (HeroItemsPopupItem)button.ComponentReference;
        if (popupItem.itemData == null) return;

        // Tapping the row that is already equipped unequips it and clears the slot.
        if (_acceptedItem == popupItem) {
            _acceptedItem.Accept(false);
            _acceptedItem = null;
            Player.current.SetEquippedItem(slot, null);
        } else {
            if (Player.current.level < popupItem.item.minLevel) {
                AlertPopup.Create(base.transform.position.z - 5f, Localization.GetMessageFormat("Hero.MinLevelAlert", popupItem.item.minLevel.ToString()));
            } else {
                if (_acceptedItem != null) _acceptedItem.Accept(false);
                _acceptedItem = popupItem;
                _acceptedItem.Accept(true);
                Player.current.SetEquippedItem(slot, popupItem.itemData);
            }
        }
    }

    private void OnItemSell(PPButtonBase button)
    {
        HeroItemsPopupItem popupItem = (HeroItemsPopupItem)button.ComponentReference;
        if (popupItem.itemData == null) return;

        // The sell button starts an upgrade, and only while the item's level is below
        // upgradeLevels; maxed items do nothing.
        if (popupItem.itemData.level < popupItem.item.upgradeLevels) {
            StartCoroutine(UpgradeItem(popupItem));
        }
    }

    private IEnumerator UpgradeItem(HeroItemsPopupItem item)
    {
        var player = Player.current;
        // The checks are repeated here because the coroutine can start after the row's state has
        // changed.
        if (item.itemData == null) yield break;
        if (item.itemData.level >= item.item.upgradeLevels) yield break;

        // GetUpgradeLevel gives the player level the next upgrade requires.
        var playerLevel = item.itemData.GetUpgradeLevel();

        if (player.level < playerLevel) {
            AlertPopup.Create(string.Format(Localization.GetMessage("HeroItemsPopup.UpgradeItem"), playerLevel.ToString()));
            yield break;
        }

        IEnumerator routine;
        // Items with a tier above the default go to the enchant popup; the rest use the
        // confirm-and-pay flow.
        if (item.item.tier > default(ItemTier)) {
            routine = EnchantItem(player, item);
        } else {
            routine = UpgradeItemOld(player, item);
        }

        // Steps the chosen routine by hand and passes each yielded value on to Unity, so it runs
        // inside this same coroutine.
        while (routine.MoveNext()) {
            yield return routine.Current;
        }
    }

    private IEnumerator EnchantItem(Player player, HeroItemsPopupItem item)
    {
        // Spawns and configures the enchant popup and returns at once; that popup handles the rest
        // of the upgrade.
        var enchantPopup = (HeroItemsEnchantPopup)Spawn(enchantPopupPrototype);
        enchantPopup.Configure(item.itemData, enchantPopupPrototype, null);
        yield break;
    }

    private IEnumerator UpgradeItemOld(Player player, HeroItemsPopupItem item)
    {
        int upgradeCost = item.itemData.GetUpgradeCost();

        // The prompt shows the cost, with PPText.Decline receiving the count and three localized
        // word forms for diamonds or gold.
        var prompt = EnchantPromptPopup.Create(
            string.Format(Localization.GetMessage("HeroItemsPopup.UpgradeItemFor"),
                upgradeCost,
                item.item.costCurrency == ItemCostCurrency.Diamonds
                    ? PPText.Decline(upgradeCost, Localization.GetMessage("Common.Diamond"), Localization.GetMessage("Common.DiamondGenitive"), Localization.GetMessage("Common.DiamondGenitivePlural"))
                    : PPText.Decline(upgradeCost, Localization.GetMessage("Common.Gold"), Localization.GetMessage("Common.GoldPlural"), Localization.GetMessage("Common.GoldGenitivePlural"))
            ),
            item.itemData
        );
        yield return prompt.WaitForResult();
        // The level and requirement checks are repeated after the wait, because the item or player
        // may have changed while the prompt was open.
        if (prompt.result != PromptPopupResult.Yes) yield break;
        if (item.itemData.level >= item.item.upgradeLevels) yield break;
        if (player.level < item.itemData.GetUpgradeLevel()) yield break;

        // The cost is read again, so the charge matches the item's current level.
        upgradeCost = item.itemData.GetUpgradeCost();

        // Diamond spends are tagged with an action name and the item's class name; a falsy result
        // means the spend failed.
        var transaction =
            (item.item.costCurrency == ItemCostCurrency.Diamonds) ?
                player.SpendDiamonds(upgradeCost, "UpgradeItem", item.item.className) :
                player.SpendGold(upgradeCost);

        if (!transaction) {
            if (item.item.costCurrency == ItemCostCurrency.Diamonds) {
                DiamondShopPopup.ShowNotEnough();
            } else {
                // The shortfall passed on is cost minus current gold (cost 500 with 320 gold gives
                // 180). If the player tops up, the callback tries the spend again and, on success,
                // upgrades, logs and saves.
                CurrencyShopPopup.ShowNotEnoughGold(upgradeCost - Player.current.gold, item.item.className, () => {
                    if (!player.SpendGold(upgradeCost)) return;

                    player.UpgradeItem(item.itemData);
                    player.LogAction("item.upgrade", new LitJson.JObject(3) {
                        { "id", item.item.className },
                        { "level", item.itemData.level },
                        { (item.item.costCurrency == ItemCostCurrency.Diamonds) ? "diamonds" : "gold", -upgradeCost },
                    });
                    player.Save(false);
                });
            }

            yield break;
        }

        // The logged level is read after UpgradeItem, and the currency amount is logged as
        // negative.
        player.UpgradeItem(item.itemData);
        player.LogAction("item.upgrade", new LitJson.JObject(3) {
        { "id", item.item.className },
        { "level", item.itemData.level },
        { (item.item.costCurrency == ItemCostCurrency.Diamonds) ? "diamonds" : "gold", -upgradeCost },
    });
        player.Save(false);
    }
    #endregion Logic
}
