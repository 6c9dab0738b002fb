/*
 * Presents a timed creature chest offer. It fills the title, faction and offer-kind text from the
 * offer, prices the buy button from a loaded store showcase, and leads either to a direct store
 * purchase or to a separate buy popup. OnShowcaseLoaded records the matching platform product id,
 * and both OnBuyTap and OnConfigureFinished read that field. So while no available product has
 * matched, the buy button is hidden and purchases are refused. A coroutine started from
 * OnConfigure keeps the countdown text current.
 */
using System;
using System.Collections;
using PPTech;
using UnityEngine;
using RalteNex;

namespace BravelandOnline {
    public class CreatureChestOfferPopup : CreatureOfferAnimationPopup {
        #pragma warning disable 0649

        public PPButtonBase closeButton;
        public PPButtonBase applyButton;
        public PPButtonBase helpButton;
        public PPButtonBase buyButton;

        public PPTextMesh descriptionText;
        public PPTextMesh titleText;

        public PPTextMesh offerTitleText;
        public PPTextMesh factionText;
        public PPTextMesh priceText;
        public BuyCreatureChestOfferPopup buyPopupPrototype;

        #pragma warning restore 0649

        private Core.CreatureChestOffer _offer;
        /// <summary>
        /// Set only when an available showcase product's id equals the offer's product. Null means
        /// no price is known.
        /// </summary>
        private String _platformProductId;

        protected override CreatureMetadata creature => _offer?.creature;
        protected override double? secondsLeft => _offer?.secondsLeft;

        public override void Configure(Core.CreatureOfferBase offer) {
            // The creature and secondsLeft overrides read this field.
            _offer = offer as Core.CreatureChestOffer;

            titleText.text = offer.creature.title;
            
            factionText.text = Localization.GetMessage("Factions."+offer.creature.faction+".TitleNominative");

            // Unit types other than Exclusive and New leave offerTitleText as it was.
            switch (_offer.unitType) {
                case Core.UnitType.Exclusive: {
                    offerTitleText.text = Localization.GetMessage("CreatureOfferPopup.Title2");
                    break;
                }
                case Core.UnitType.New: {
                    offerTitleText.text = Localization.GetMessage("CreatureOfferPopup.Title1");
                    break;
                }
            }
            base.Configure(offer);
        }

        protected override void OnAppear() {
            PlatformExtrasManager.current.LogOffer("creatureChest-" + _offer.creature.className, "show");
            base.OnAppear();
        }

        protected override IEnumerator OnShowcaseLoaded(IapShowcase showcase) {
            // A null or failed showcase skips the search and falls through to the unavailable text
            // below.
            if (showcase != null && showcase.IsSuccessful) {
                foreach (var showcaseProduct in showcase.Products) {
                    // The first product that is available and matches the offer's product wins,
                    // and the loop stops there.
                    if (showcaseProduct.IsAvailable && showcaseProduct.Id == _offer.product) {
                        priceText.text = string.Format(Localization.GetMessage(
                            "BundleOfferPopup.BuyFor"), showcaseProduct.Product.PriceText);
                        _platformProductId = showcaseProduct.Product.Id;
                        break;
                    }
                }
            }

            // When nothing matched, the price area shows the unavailable message in dark gray
            // instead of a price.
            if (_platformProductId == null) {
                priceText.text = Localization.GetMessage("BundleOfferPopup.Unavailable");
                priceText.color = CommonUI.current.uiDarkGrayColor;
            }
            
            // The button takes input even when no product matched, so OnBuyTap can explain the
            // reason with an alert.
            buyButton.ShouldReceiveInput = true;
            buyButton.Tap = OnBuyTap;
            // Nothing is yielded, and all the work above is done before returning.
            return null;
        }

        private void OnBuyTap(PPButtonBase obj) {
            // The checks run in order: device payments, then showcase state, then the matched
            // product. The first one that fails shows its own alert and stops the purchase.
            if (!IapManager.current.CanMakePayments) {
                AlertPopup.Create(Localization.GetMessage("BundleOfferPopup.PurchaseDisable"));
                return;
            }
            if (_showcase == null || !_showcase.IsSuccessful || !_showcase.IsAllowed) {
                AlertPopup.Create(Localization.GetMessage("BundleOfferPopup.PurchaseDisable1"));
                return;
            }
            
            if (_platformProductId == null) {
                AlertPopup.Create(Localization.GetMessage("BundleOfferPopup.PurchaseDisableAtMoment"));
                return;
            }

            Buy(_platformProductId, _offer);
        }

        protected override void OnConfigureFinished() {
            // The player already owns the offered creature when any available unit's name equals
            // its className.
            bool hasPurchasedUnit = false;
            foreach (var playerUnitData in Core.Player.current.unitsAvailable) {
                if (playerUnitData.name == _offer.creature.className) {
                    hasPurchasedUnit = true;
                    break;
                }
            }

            // Either owning the creature or having no matched product swaps the buy button for the
            // description text.
            if (hasPurchasedUnit || _platformProductId == null) {
                buyButton.gameObject.SetActive(false);
                descriptionText.gameObject.SetActive(true);
            }
            else {
                buyButton.gameObject.SetActive(true);
                descriptionText.gameObject.SetActive(false);
            }
        }

        protected override void OnConfigure() {
            base.OnConfigure();

            closeButton.Tap = CloseHandler;
            helpButton.Tap = b => CommonUI.current.MakeUnitInfoPopup(_offer.creature);
            
            // A null secondsLeft means no timer is shown. An offer already at zero shows the end
            // text at once without starting the coroutine.
            if (_offer.secondsLeft != null) {
                if (_offer.secondsLeft.Value > 0) {
                    StartCoroutine(TimerCoroutine());
                }
                else {
                    timerText.text = Localization.GetMessage("BundleOfferPopup.OfferEnd");
                }
            }

            // Applying hands this offer to a freshly spawned buy popup and closes this one.
            applyButton.Tap = (b) => {
                var buyPopup = (BuyCreatureChestOfferPopup) Popup.Spawn(buyPopupPrototype);
                buyPopup.offer = _offer;
                Close();
            };
        }

        private IEnumerator TimerCoroutine() {
            // Starting at -1 makes the first pass always differ, so the text is written
            // immediately.
            var seconds = -1;

            while (true) {
                if (_offer.secondsLeft == null) {
                    timerText.text = String.Empty;
                    break;
                }

                if (_offer.secondsLeft != null && _offer.secondsLeft <= 0) {
                    timerText.text = Localization.GetMessage("BundleOfferPopup.OfferEnd");
                    break;
                }

                // Fractions are truncated, so 59.7 becomes 59. The text is only rewritten when the
                // whole-second value changes, which is about once per second rather than every
                // frame.
                var newSeconds = (int)_offer.secondsLeft;
                if (newSeconds != seconds) {
                    seconds = newSeconds;
                    timerText.text = String.Format(Localization.GetMessage("CreatureOfferPopup.OfferEndAt"), Utilities.MakeTime(seconds));
                }

                // Waits one frame. The loop ends only when secondsLeft becomes null, which clears
                // the text, or reaches zero, which shows the end message.
                yield return null;
            }
        }
    }
}
