/*
 * Shows an offer to buy a creature chest for diamonds or gold, then carries out the purchase
 * through the server. OnConfigure wires the buttons and fills text and prices from the offer
 * field, which must be assigned before configuration. Refresh re-reads prices after each purchase
 * and hides the gold button when the offer does not allow gold. A tap runs TryBuy, which confirms
 * with the player and checks funds, then Buy, which reserves an exchange operation on the server,
 * records it on the player and saves. The squad size sent with the operation is the _amount worked
 * out in ConfigureText.
 */
using System.Collections;
using BravelandOnline.Core;
using LitJson;
using RalteNex;
using UnityEngine;
using System;

namespace BravelandOnline
{
    /// <summary>
    /// Попап, представляющий статическое предложение о покупке специального набора.
    /// </summary>
    public class BuyCreatureChestOfferPopup : Popup
    {
        /// <summary>
        /// Текст заговолка окна.
        /// </summary>
        public PPTextMesh title;
        /// <summary>
        /// Текст описания достигаемукого результата.
        /// </summary>
        public PPTextMesh descriptionResult;
        /// <summary>
        /// Элементы стоимости в алмазах;
        /// </summary>
        public CostGroup diamondCost;
        /// <summary>
        /// Элементы стоимости в золоте;
        /// </summary>
        public CostGroup goldCost;
        /// <summary>
        /// Кнопка выхода.
        /// </summary>
        public PPButtonBase exitButton;
        public PPSpriteButton diamondBuyButton;
        public PPSpriteButton goldBuyButton;

        /// <summary>
        /// Not serialized, so it must be set from code before the popup is configured.
        /// </summary>
        [NonSerialized]
        public BravelandOnline.Core.CreatureChestOffer offer;

        private int _amount;
        private float _probability;

        /// <summary>
        /// Prices are cached by Refresh so TryBuy charges the values currently shown.
        /// </summary>
        private SecurityInt _diamondPrice;
        private SecurityInt _goldPrice;
        /// <summary>
        /// Ensures the diamond button is recentred only once. It also forces diamond payment in
        /// TryBuy.
        /// </summary>
        private bool hiddenGoldButton = false;
        
        protected override void OnConfigure()
        {
            base.OnConfigure(); 

            exitButton.Tap = CloseHandler;
            
            // Refresh calls ConfigureText again after updating prices, so text is filled twice on
            // configuration.
            ConfigureText();
            Refresh();
            diamondBuyButton.Tap = OnBuyButton;
            goldBuyButton.Tap = OnBuyButton;
        }

        private void ConfigureText()
        {
            // Whether the player already has a unit of this class picks the title, the probability
            // and the description template.
            var creature = Player.current.GetAvaliableUnit(offer.creature.className);

            title.text = creature == null ? Localization.GetMessage("CreatureOfferPopup.Title1") : Localization.GetMessage("BuyCreatureChestOfferPopup.SeekCreature");
            
            var max = offer.creature.GetMaxCreatures();
            
            // The squad size is floor(max × percent) with a minimum of 1. For example, max 40 and
            // percent 0.15 give 6, while max 3 and percent 0.1 floor to 0 and become 1.
            _amount = Mathf.Max(1, Mathf.FloorToInt(max*offer.percent));
            _probability = creature != null ? offer.secondaryProbability : offer.primaryProbability;
            
            if (creature != null)
            {
                // The probability is shown as a whole percentage, so 0.25 becomes 25. Owners see
                // the offer's min and max amount, and non-owners see _amount out of max.
                var description = string.Format(
                    Localization.GetMessage("BuyCreatureChestOfferPopup.SquadChance2"), Mathf.RoundToInt(_probability*100), offer.creature.title,
                    offer.minAmount, offer.maxAmount
                );
                
                descriptionResult.text = PPText.WrapRich(description, 35);
            }
            else
            {
                var description = string.Format(
                    Localization.GetMessage("BuyCreatureChestOfferPopup.SquadChance"), Mathf.RoundToInt(_probability*100), offer.creature.title,
                    _amount, max
                );

                descriptionResult.text = PPText.WrapRich(description, 35);
            }
        }

        private void Refresh()
        {
            _diamondPrice = offer.diamondCost;

            diamondCost.Set(_diamondPrice);

            if (offer.availableBuyForGold)
            {
                _goldPrice = offer.goldCost;
                goldCost.Set(_goldPrice);
            }
            else
            {
                goldBuyButton.gameObject.SetActive(false);
                if (!hiddenGoldButton)
                {
                    var localPosotion = diamondBuyButton.transform.localPosition;
                    // Subtracting the current x sets the local x to 0, moving the diamond button
                    // into the gold button's absence.
                    diamondBuyButton.transform.localPosition += new Vector3(-localPosotion.x, 0, 0);
                    hiddenGoldButton = true;
                }
                
            }

            ConfigureText();
        }

        private void OnBuyButton(PPButtonBase button)
        {
            StartCoroutine(TryBuy(button.Index));
        }

        private IEnumerator TryBuy(int buttonIndex)
        {
            // Button index 1, or a hidden gold button, means diamonds. Any other index pays in
            // gold.
            var cost = buttonIndex == 1 || hiddenGoldButton
                ? new BravelandOnline.Core.GameCost(BravelandOnline.Core.GameCurrency.Diamonds, _diamondPrice)
                : new BravelandOnline.Core.GameCost(BravelandOnline.Core.GameCurrency.Gold, _goldPrice);
            
            var popup = PromptPopup.Create(string.Format(Localization.GetMessage("BuyCreatureChestOfferPopup.LegendaryChest"), cost), 1, 1);

            yield return popup.WaitForResult();
            if (popup.result == PromptPopupResult.Yes)
            {
                // When funds are short, ShowNotEnough gets a tag naming the creature and a
                // callback that starts Buy. The coroutine then ends without buying directly.
                if (!Player.current.Check(cost))
                {
                    cost.ShowNotEnough(
                        "NewCreatureChest " + offer.creature.className,
                        () =>
                        {
                            StartCoroutine(Buy(cost));
                        }
                    );
                    yield break;
                }
            }
            else
                yield break;

            StartCoroutine(Buy(cost));
        }

        private IEnumerator Buy(BravelandOnline.Core.GameCost cost)
        {
            var loader = LoadingPopup.Create(Localization.GetMessage("Common.Loading"));

            var operation = new BravelandOnline.Core.CreatureChestOperation(
                BravelandOnline.Core.ExchangeOperation.GetTimestamp(),
                offer,
                cost,
                _amount
            );

            // The using block disposes the request when the coroutine finishes or breaks out.
            using (var server = Remote.current.ReserveExchangeOperation(operation.ToJson()))
            {
                // Polls once per frame until the request leaves the Working state.
                while (server.status == BravelandOnline.Core.RemoteRequestStatus.Working)
                    yield return null;

                if (server.status != BravelandOnline.Core.RemoteRequestStatus.Success)
                {
                    // Connectivity errors and other failures get different alerts. The loader is
                    // closed in both cases before exiting.
                    if (server.error.CheckOffline())
                    {
                        AlertPopup.Create(
                            Localization.GetMessage("UnitRefill.NoConnection")
                        );
                    }
                    else
                    {
                        AlertPopup.Create(
                            Localization.GetMessage("HeroItemsEnchantPopupButton.OperationError")
                        );
                    }

                    loader.Close();
                    yield break;
                }

                // If the server returns its own exchange operation, it replaces the locally built
                // one before being stored.
                var receivedOperationJson = server.result.Object("exchangeOperation");

                if (receivedOperationJson!=null)
                {
                    operation = new BravelandOnline.Core.CreatureChestOperation(receivedOperationJson);
                }

                // The offer is notified first, so Refresh shows the offer's updated prices for a
                // further purchase.
                offer.OnBuy();
                Refresh();

                Player.current.AddExchangeOperation(operation);

                var save = SaveManager.current.Save(Player.current, false);

                // The loading popup stays open until the save task completes.
                while (!save.IsCompleted)
                    yield return null;

                loader.Close();
            }
        }
    }
}
