/*
 * Shows one unit refill offer: the creature's icon, the offered amount, the player's current count
 * against its maximum, and a price in gold or diamonds. It also handles buying that offer.
 * Configure stores the slot, wires the tap handler, draws the slot once and subscribes to the
 * player's unit count and refill refresh events; OnDestroy removes those same listeners.
 * Event-driven redraws go through RefreshPreload, which waits for texture loading to finish first.
 * Refresh records the chosen currency and diamond price in fields that OnTap reads later, so a tap
 * uses the currency shown by the last redraw.
 */
using BravelandOnline.Core;
using PPTech;
using UnityEngine;
using RalteNex;

namespace BravelandOnline
{
    public class Shop2UnitRefillSlot : MonoBehaviour
    {
        public PPButtonBase button;
        public PPOpacityController unlockedOpacity;
        public PPSprite image;
        public PPSprite hasUnitIcon;
        public PPTextMesh availableAmountLabel;
        public PPTextMesh currentCountLabel;

        public CostGroup cost;
        public PPOpacityController costOpacity;

        public PPTextMesh soldOutLabel;
        public PPTextMesh lockedLabel;
        public PPTextMesh maximumLabel;

        /// <summary>
        /// Set by Configure. Refresh, the event handlers and OnTap dereference it without a null
        /// check, so Configure must run before any of them.
        /// </summary>
        [System.NonSerialized]
        private UnitRefillSlot _slot;
        /// <summary>
        /// Written only by Refresh in the diamond branch. OnTap charges this stored value instead
        /// of recomputing it.
        /// </summary>
        private int _diamondsCost;
        private GameCurrency _currency;

        public void Configure(UnitRefillSlot slot)
        {
            _slot = slot;
            button.Tap = OnTap;

            availableAmountLabel.color = availableAmountLabel.color;
            if (slot != null && slot.creature != null)
            {
                // GetRarenessColor can return null, and then the label keeps its current color.
                availableAmountLabel.color = CommonUI.current.GetRarenessColor(slot.creature.rareness, true) ?? availableAmountLabel.color;
            }
            Refresh();

            Player.current.onUnitsCountChanged.AddListener(OnUnitsCountChanged);
            Player.current.unitRefill.onRefresh.AddListener(OnRefresh);
        }

        /// <summary>
        /// Asks the creature's icon bundle to preload its sprite. It redraws at once if the texture
        /// manager is idle; otherwise it starts a coroutine that checks once per frame until
        /// loading ends.
        /// </summary>
        private void RefreshPreload()
        {
            if (_slot.creature)
            {
                _slot.creature.iconSpriteBundle.PreloadAnimation(_slot.creature.iconSprite);
            }
            if (!GlobalSingleton<PPTextureManager>.current.isLoading)
            {
                Refresh();
                return;
            }
            StartCoroutine(RefreshPreloadCoroutine());
        }

        private System.Collections.IEnumerator RefreshPreloadCoroutine()
        {
            while (GlobalSingleton<PPTextureManager>.current.isLoading)
                yield return null;
            Refresh();
        }

        private void Refresh()
        {
            var slot = _slot;
            // Below player level 6 the offer is hidden behind a localized locked message formatted
            // with 6, and the button is disabled. OnTap repeats the same level check.
            if (Player.current.level < 6)
            {
                this.unlockedOpacity.opacity = 0f;
                this.lockedLabel.text = string.Format(Localization.GetMessage("Shop2ChestNormal.AvailableFrom"), 6);
                this.button.IsEnabled = false;
                return;
            }
            // A slot without a creature shows the slot's own locked text instead of an offer.
            if (!slot.creature)
            {
                this.unlockedOpacity.opacity = 0f;
                this.lockedLabel.text = slot.GetLockedText();
                this.button.IsEnabled = false;
                return;
            }
            // The has-unit marker is opaque only when this creature is among the player's picked
            // units.
            this.hasUnitIcon.opacity = this.ResolveHasUnitOpacity(slot.creature);
            this.unlockedOpacity.opacity = 1f;
            this.lockedLabel.text = string.Empty;
            this.availableAmountLabel.text = "x" + slot.amount;
            if (slot != null && slot.creature != null)
            {
                availableAmountLabel.color = CommonUI.current.GetRarenessColor(slot.creature.rareness, true) ?? availableAmountLabel.color;
            }
            this.image.ChangeBundle(slot.creature.iconSpriteBundle, slot.creature.iconSprite);
            // A unit the player lacks counts as 0, so with GetMaxCreatures returning 10 the label
            // reads 0/10.
            var unit = Player.current.GetAvaliableUnit(slot.creature.name);
            var amount = unit != null ? unit.amount : 0;
            var maxAmount = slot.creature.GetMaxCreatures();
            this.currentCountLabel.text = amount + "/" + maxAmount;
            // There are three display states: sold out (nothing left, button off), at maximum
            // (button stays on so that OnTap can show the leadership popup), and priced.
            if (slot.amount == 0)
            {
                this.button.IsEnabled = false;
                this.soldOutLabel.opacity = 1f;
                this.maximumLabel.opacity = 0f;
                this.costOpacity.opacity = 0f;
            }
            else
            if (!Player.current.cache.vars.unitRefillAllowOverbuy && amount >= maxAmount)
            {
                // Reached only when overbuying is off and the player already holds at least the
                // maximum. The cost is hidden, but a tap still reaches OnTap, which spawns
                // NotEnoughLeadershipPopup.
                this.button.IsEnabled = true;
                this.soldOutLabel.opacity = 0f;
                this.maximumLabel.opacity = 1f;
                this.costOpacity.opacity = 0f;
            }
            else
            {
                this.button.IsEnabled = true;
                this.soldOutLabel.opacity = 0f;
                this.maximumLabel.opacity = 0f;
                this.costOpacity.opacity = 1f;

                // Diamond pricing applies when everyNthCreature is positive and the owned amount
                // is a multiple of it. With everyNthCreature set to 3, owned counts 0, 3 and 6 pay
                // diamonds, while 1, 2 and 4 pay gold. A value of 0 or less turns diamonds off and
                // also avoids a modulo by zero.
                if (Player.current.cache.vars.everyNthCreature > 0 && amount % Player.current.cache.vars.everyNthCreature == 0)
                {
                    // Converts the gold cost at a rate that grows with level and rounds up. For
                    // example, cost 1000 with base 100, level 10 and step 10 gives 1000 / 200 = 5
                    // diamonds.
                    var diamondsValue = Mathf.CeilToInt((float)slot.GetCurrentCost() / (Player.current.cache.buyingGoldDirectlyBase + Player.current.level * Player.current.cache.buyingGoldDirectlyStep));
                    // Each listed rareness caps the price at its configured maximum, so 5 becomes
                    // 3 when the cap is 3. Rarenesses not listed keep the computed value.
                    switch (_slot.creature.rareness)
                    {
                        case CreatureRareness.Common:
                            diamondsValue = Mathf.Min(diamondsValue, Player.current.cache.vars.creatureCommonMaxCost); break;
                        case CreatureRareness.Rare:
                            diamondsValue = Mathf.Min(diamondsValue, Player.current.cache.vars.creatureRareMaxCost); break;
                        case CreatureRareness.Elite:
                            diamondsValue = Mathf.Min(diamondsValue, Player.current.cache.vars.creatureEliteMaxCost); break;
                        case CreatureRareness.Legend:
                            diamondsValue = Mathf.Min(diamondsValue, Player.current.cache.vars.creatureLegendMaxCost); break;
                    }
                    _diamondsCost = diamondsValue;
                    this.cost.Set(new GameCost { currency = GameCurrency.Diamonds, value = diamondsValue });
                    _currency = GameCurrency.Diamonds;
                }
                else
                {
                    // The gold price shown here is read from GetCurrentCost, and OnTap reads
                    // GetCurrentCost again at tap time.
                    this.cost.Set(new GameCost { currency = GameCurrency.Gold, value = slot.GetCurrentCost() });
                    _currency = GameCurrency.Gold;
                }
            }
        }
        /// <summary>
        /// Removes the listeners added in Configure, so the player's events stop calling into a
        /// destroyed component.
        /// </summary>
        void OnDestroy()
        {
            Player.current.onUnitsCountChanged.RemoveListener(OnUnitsCountChanged);
            Player.current.unitRefill.onRefresh.RemoveListener(OnRefresh);
        }

        /// <summary>
        /// Tries 10 by 5 index pairs through GetPickedUnit and returns 1 at the first picked unit
        /// whose name matches the creature; otherwise it returns 0. Matching is by name, not by
        /// reference.
        /// </summary>
        private float ResolveHasUnitOpacity(CreatureMetadata creature)
        {
            for (int z = 0; z < 10; ++z)
            {
                for (int j = 0; j < 5; ++j)
                    {
                        int _;
                        var u1 = Player.current.GetPickedUnit(j, out _, z);
                        if (u1 != null && u1.name == creature.name)
                        {
                            return 1f;
                        }
                    }
                }
            return 0f;
        }

        private void OnUnitsCountChanged(Player player, PlayerUnitsCountChangedEventData data)
        {
            // Ignores count changes for other units, and ignores every change while the slot has
            // no creature.
            if (!_slot.creature || data.unit.name != _slot.creature.name)
                return;
            RefreshPreload();
        }

        private void OnRefresh(UnitRefill refill)
        {
            RefreshPreload();
        }

        private void OnTap(PPButtonBase button)
        {
            var creature = _slot.creature;
            // Ignores taps on an empty slot, a sold-out slot, or a slot that is locked by level.
            if (!creature || _slot.amount <= 0 || Player.current.level < 6)
                return;

            // With overbuying off, a player who already owns the maximum gets the leadership popup
            // instead of a purchase.
            if (!Player.current.cache.vars.unitRefillAllowOverbuy)
            {
                var unit = Player.current.GetAvaliableUnit(creature.name);
                int amount = unit != null ? unit.amount : 0;
                if (amount >= creature.GetMaxCreatures())
                {
                    NotEnoughLeadershipPopup.Spawn(creature.profession);
                    return;
                }
            }

            var cost = _slot.GetCurrentCost();
            if (_currency == GameCurrency.Gold)
            {
                // When gold is short, the popup receives the shortfall; cost 500 with 320 gold
                // passes 180. The callback passed to it consumes the slot and saves only if
                // Consume succeeds.
                if (Player.current.gold < cost)
                {
                    CurrencyShopPopup.ShowNotEnoughGold(cost - Player.current.gold, creature.creature.name, () =>
                    {
                        if (_slot.Consume())
                        {
                            Player.current.Save(false);
                        }
                    });
                    return;
                }

                if (_slot.Consume())
                {
                    Player.current.Save(false);
                }
            }
            else
            {
                // Diamond purchases charge the price from the last Refresh, not the gold cost read
                // above, and ask for confirmation first.
                cost = _diamondsCost;
                PromptPopup.Create(
                        string.Format(Localization.GetMessage("StoreUnitSlot.BuyFrom"), _slot.creature.title, cost, PPText.Decline(cost, Localization.GetMessage("Common.Diamond"), Localization.GetMessage("Common.DiamondGenitive"), Localization.GetMessage("Common.DiamondGenitivePlural"))),
                        1f, 1f
                    ).onResult = p =>
                {
                    // Only a Yes result spends diamonds. After a Yes the slot is redrawn even if
                    // ConsumeDiamonds fails.
                    if (p.result == PromptPopupResult.Yes)
                    {
                        if (_slot.ConsumeDiamonds(cost))
                        {
                            Player.current.Save(false);
                        }
                        Refresh();
                    }
                };
            }
        }
    }
}
