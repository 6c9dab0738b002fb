/*
 * Shows one unit type in the store and lets the player buy one more of it for diamonds. Configure
 * stores the creature and owning popup and calls Refresh. Refresh draws one of three states: an
 * empty slot with locked text when no creature is set, an unknown count when the player has no
 * entry for the unit, or owned/maximum with either the price or the maximum notice. The tap
 * handler recomputes the same price, so the prompt matches the label.
 */
using System;
using BravelandOnline.Core;
using RalteNex;
using UnityEngine;

namespace BravelandOnline
{
    /// <summary>
    /// Слот юнита в магазине.
    /// </summary>
    public class StoreUnitSlot : MonoBehaviour
    {
        /// <summary>
        /// Делитель, указывающий, что все значение должно быть кратно 5.
        /// </summary>
        private const int CostDivisorCeil = 5;

        /// <summary>
        /// Кнопка покупки.
        /// </summary>
        public PPSpriteButton slotButton;

        /// <summary>
        /// Иконка юнита.
        /// </summary>
        public PPSprite icon;

        /// <summary>
        /// Число юнитов типа у игрока.
        /// </summary>
        public PPTextMesh countLabel;

        /// <summary>
        /// Надпись: создание будет доступно завтра.
        /// </summary>
        public PPTextMesh lockedText;

        /// <summary>
        /// Текст стоимости.
        /// </summary>
        public PPTextMesh costLabel;

        /// <summary>
        /// Ограничение по максимальному количеству на главной.
        /// </summary>
        public PPTextMesh maximumLabel;

        /// <summary>
        /// Для скрытия надписи о стоимости.
        /// </summary>
        public PPOpacityController costOpacity;

        /// <summary>
        /// Видит ли игрок этого юнита.
        /// </summary>
        public PPOpacityController unlockedOpacity;

        /// <summary>
        /// Префаб магазина.
        /// </summary>
        public Shop2Popup shopPopupPrototype;

        /// <summary>
        /// Тип юнита, которого можно купить через слот.
        /// </summary>
        [NonSerialized]
        public CreatureMetadata creature;

        /// <summary>
        /// Попап, в котором расположен этот слот.
        /// </summary>
        [NonSerialized]
        public StorePopup storePopup;

        /// <summary>
        /// Настраивает слот.
        /// </summary>
        /// <param name="creature">Метаданные юнита, который доступен для покупки через этот слот.</param>
        /// <param name="popup">Попап, в котором расположен этот слот.</param>
        public void Configure(CreatureMetadata creature, StorePopup popup)
        {
            this.creature = creature;
            storePopup = popup;
            slotButton.Tap = TapSlotButton;
            Refresh();
        }

        private void Refresh()
        {
            if (creature == null)
            {
                slotButton.enabled = false;
                unlockedOpacity.opacity = 0;
                lockedText.opacity = 1;
            }
            else
            {
                slotButton.enabled = true;
                unlockedOpacity.opacity = 1;
                lockedText.opacity = 0;

                icon.ChangeBundle(creature.iconSpriteBundle, creature.iconSprite);

                var data = Player.current.GetAvaliableUnit(creature.className);
                // When the player has no entry for this unit, the count shows "???" and the cost
                // is hidden behind a locked message.
                if (data == null)
                {
                    countLabel.text = "???";
                    costOpacity.opacity = 0;
                    maximumLabel.opacity = 1;
                    maximumLabel.text = Localization.GetMessage("SpellsHeroSlot.ContentLockedSearch0");
                }
                else
                {
                    var maxCreatures = creature.GetMaxCreatures();
                    // With 2 owned of a maximum of 5, the slot shows "2/5" with the price; at 5 of
                    // 5 the price hides and the maximum notice shows.
                    countLabel.text = string.Format("{0}/{1}", data.amount, maxCreatures);
                    costOpacity.opacity = data.amount < maxCreatures ? 1 : 0;

                    maximumLabel.opacity = data.amount >= maxCreatures ? 1 : 0;
                    maximumLabel.text = Localization.GetMessage("StoreUnitSlot.ContentUnlockedMaximum4");
                    
                    slotButton.enabled = true;
                    var currentCost = creature.GetCostDiamond(data.amount);
                    // The price is rounded by CeilTo with the divisor and never drops below 5, so
                    // a raw cost of 0 still shows 5.
                    currentCost = Mathf.Max(CostDivisorCeil, currentCost.CeilTo(CostDivisorCeil));
                    costLabel.text = currentCost.ToString();
                }
            }
        }

        private void TapSlotButton(PPButtonBase _)
        {
            if (creature == null) return;
            var data = Player.current.GetAvaliableUnit(creature.className);
            // With no entry for the unit, a tap closes the store and opens the shop instead of
            // buying.
            if (data == null)
            {
                if (storePopup != null) storePopup.Close();
                Popup.Spawn(shopPopupPrototype);
                return;
            }

            var currentCost = creature.GetCostDiamond(data.amount);
            currentCost = Mathf.Max(CostDivisorCeil, currentCost.CeilTo(CostDivisorCeil));
            // A full unit count opens the leadership notice for the creature's profession instead
            // of a purchase.
            if (data.amount >= creature.GetMaxCreatures())
            {
                NotEnoughLeadershipPopup.Spawn(creature.profession);
                return;
            }

            PromptPopup.Create(
                    string.Format(Localization.GetMessage("StoreUnitSlot.BuyFrom"),
                        creature.title, currentCost, PPText.Decline(currentCost,
                            Localization.GetMessage("Common.Diamond"),
                            Localization.GetMessage("Common.DiamondGenitive"),
                            Localization.GetMessage("Common.DiamondGenitivePlural"))))
                .onResult = p =>
                {
                    // currentCost is captured by the closure, so the amount spent equals the
                    // amount shown in the prompt.
                    if (p.result != PromptPopupResult.Yes) return;
                    // A failed spend shows the diamond shop offer and adds no unit.
                    if (!Player.current.SpendDiamonds(currentCost, "Unit", creature.className))
                    {
                        DiamondShopPopup.ShowNotEnough();
                        return;
                    }

                    // After the spend, one unit is added and the purchase is logged with the unit
                    // id, count 1 and negative diamonds. The player is then saved and the slot
                    // redrawn for the new count and price.
                    Player.current.AddUnits(creature, 1, false);
                    Player.current.LogAction("buy.unit", new LitJson.JObject(3)
                    {
                        {
                            "unit", new LitJson.JObject(2)
                            {
                                {"id", creature.className},
                                {"count", 1}
                            }
                        },
                        {"diamonds", -currentCost},
                    });
                    Player.current.Save(false);
                    Refresh();
                };
        }
    }
}
