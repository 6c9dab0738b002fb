/*
 * Builds a popup that sells one bundle offer. Configure stores the offer and writes the header and
 * title. OnConfigure then lays out up to five item slots in a centered row, widens the background
 * if the row does not fit, and starts a countdown. When the store showcase loads, OnShowcaseLoaded
 * finds the offer's product, shows its price, keeps the platform product id and enables the buy
 * button. The buy tap handler checks payment availability, showcase state and that id before
 * calling Buy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using RalteNex;
using LitJson;
using BravelandOnline.Core;

namespace BravelandOnline
{
    public class BundleOfferPopup : IapOfferPopup
    {
        public PPButtonBase closeButton;
        public PPButtonBase buyButton;
        
        public PPTextMesh headerText;
        public PPTextMesh titleText;
        public PPTextMesh priceText;
        public PPTextMesh timerText;

        public Transform slotContainer;
        /// <summary>
        /// slotSpacing is the x distance between neighbouring slot centers; slotBorders is extra
        /// width added to the slot row before it is compared with the background width.
        /// </summary>
        public float slotSpacing;
        public float slotBorders;
        public BundleOfferPopupSlot slotPrototype;

        private BundleOffer _offer;
        /// <summary>
        /// Holds the store id of the matched showcase product. It stays null when no available
        /// product matched, so the price reads as unavailable and a buy tap shows an alert instead
        /// of buying.
        /// </summary>
        private string _platformProductId;

        public void Configure(BundleOffer offer)
        {
            _offer = offer;

            // King and League themes write their own title and return true, so the display-based
            // title below is used only for the other themes.
            if (!ConfigureHeader(offer))
            {
                switch (offer.display)
                {
                    case BundleOfferDisplay.Times:
                        // displayValue is printed with at most two decimals in invariant culture
                        // (2.5 gives "2.5", 3.0 gives "3"). The same value goes to PPText.Decline
                        // with three localized word forms.
                        titleText.text = string.Format(
                            Localization.GetMessage("BundleOfferPopup.Advantage"),
                            offer.displayValue.ToString("0.##", CultureInfo.InvariantCulture),
                            PPText.Decline(
                                offer.displayValue,
                                Localization.GetMessage("Common.Once"),
                                Localization.GetMessage("Common.Once2"),
                                Localization.GetMessage("Common.OnceMany")));
                        break;
                    case BundleOfferDisplay.Percent:
                        titleText.text = string.Format(
                            Localization.GetMessage("BundleOfferPopup.Discount"),
                            offer.displayValue.ToString("0.##", CultureInfo.InvariantCulture));
                        break;
                }
            }
        }

        /// <summary>
        /// Instantiates one slot per JSON object in items, skipping null and non-object entries,
        /// and stops after five slots. Slots are attached to container from left to right, spaced
        /// by spacing and centered on x = 0, and each is given the supplied opacity controller. A
        /// null items array yields an empty list.
        /// </summary>
        public static List<TSlot> CreateSlots<TSlot>(int offerId, JArray items, TSlot prototype, Transform container, float spacing, PPOpacityController opacityController)
            where TSlot : BundleOfferPopupSlotBase
        {
            List<TSlot> slots = new List<TSlot>(items != null ? items.Count : 0);
            if (items != null)
                for (int i = 0; i < items.Count && slots.Count < 5; i++)
                {
                    JValue slotData = items[i];
                    if (slotData != null && slotData.ValueType == JValueType.Object)
                    {
                        TSlot slot = Instantiate<TSlot>(prototype);
                        slot.Configure(offerId, slotData);
                        slots.Add(slot);
                    }
                }

            // The first slot starts half the row width left of zero: with 3 slots and spacing 100,
            // x runs -100, 0, 100.
            Vector2 position = new Vector2(-0.5f * spacing * (slots.Count - 1), 0f);
            float slotXMin = 0f, slotXMax = 0f;
            for (int i = 0; i< slots.Count; i++)
            {
                TSlot slot = slots[i];
                slot.opacityController.opacityController = opacityController;
                slot.transform.AttachTo(container, position);

                PPSprite ppSprite = slot.GetComponent<PPSprite>();
                Rect area = ppSprite.GetSpriteArea();
                Utilities.Min(ref slotXMin, area.xMin + position.x);
                Utilities.Max(ref slotXMax, area.xMax + position.x);

                position.x += spacing;
            }

            return slots;
        }

        private bool ConfigureHeader(BundleOffer offer)
        {
            switch (offer.theme)
            {
                case BundleOfferTheme.Holiday:
                    headerText.text = Localization.GetMessage("BundleOfferPopup.Congratulation");
                    break;
                case BundleOfferTheme.Christmas:
                    headerText.text = Localization.GetMessage("BundleOfferPopup.Christmas");
                    break;
                case BundleOfferTheme.NewYear:
                    headerText.text = Localization.GetMessage("BundleOfferPopup.NewYear");
                    break;
                case BundleOfferTheme.Halloween:
                    headerText.text = Localization.GetMessage("BundleOfferPopup.Halloween");
                    break;
                case BundleOfferTheme.King:
                    titleText.text = Localization.GetMessage("BundleOfferPopup.RoyalOffer");
                    return true;
                case BundleOfferTheme.League:
                    headerText.text = Localization.GetMessage("BundleOfferPopup.SpecialOffer");
                    titleText.text = Localization.GetMessage("BundleOfferPopup.NewLeague");
                    return true;
                default:
                    break;
            }

            return false;
        }

        /// <summary>
        /// Reads _offer, so Configure must have been called before this runs.
        /// </summary>
        protected override void OnConfigure()
        {
            base.OnConfigure();
            closeButton.Tap = CloseHandler;

            List<BundleOfferPopupSlot> slots = CreateSlots(
                _offer.id, _offer.items, slotPrototype, slotContainer,
                slotSpacing, opacityController);

            float minX = 0f, maxX = 0f;
            // CreateSlots places slots in increasing x, so the first slot gives the row's left
            // edge and the last gives its right edge. With no slots both stay 0, and the row width
            // is just slotBorders.
            if (slots.Count > 0)
            {
                BundleOfferPopupSlot slot = slots[0];
                minX = slot.GetComponent<PPSprite>().GetSpriteArea().xMin + slot.transform.localPosition.x;
                slot = slots[slots.Count-1];
                maxX = slot.GetComponent<PPSprite>().GetSpriteArea().xMax + slot.transform.localPosition.x;
            }

            PPSprite background = GetComponent<PPSprite>();
            Rect backgroundArea = background.GetSpriteArea();
            float slotsAreaWidth = maxX - minX + slotBorders;

            // The background only ever grows along x, by k = row width / background width; for
            // example, 250 against 200 gives k = 1.25.
            if (slotsAreaWidth > backgroundArea.width)
            {
                Vector2 scale = background.scale;
                float k = slotsAreaWidth / backgroundArea.width;
                scale.x *= k;

                Transform closeButtonTransform = closeButton.transform;
                Vector3 position = closeButtonTransform.position;
                // The close button's gap to the background's right edge is measured before
                // rescaling. After the area is re-read, the button is placed the same gap from the
                // new edge, floored to whole units and moved further left by floor(k*3), which is
                // 3 for k = 1.25.
                float closeButtonDistanceFromRight = transform.position.x + backgroundArea.xMax - position.x;

                background.scale = scale;

                backgroundArea = background.GetSpriteArea();
                position.x = Mathf.Floor(transform.position.x + backgroundArea.xMax - closeButtonDistanceFromRight) - Mathf.Floor(k*3f);
                closeButtonTransform.position = position;
            }

            // A null secondsLeft shows no timer; a non-positive one shows the ended message
            // without starting the coroutine.
            if (_offer.secondsLeft != null)
            {
                if (_offer.secondsLeft.Value > 0.0)
                    StartCoroutine(TimerCoroutine());
                else
                    timerText.text = Localization.GetMessage("BundleOfferPopup.OfferEnd");
            }
        }

        /// <summary>
        /// Reads _offer.secondsLeft every frame and rewrites the text only when its whole-second
        /// part changes; seconds starts at -1 so the first pass always writes. The loop ends with
        /// empty text if secondsLeft becomes null, or with the ended message once it is zero or
        /// less.
        /// </summary>
        private IEnumerator TimerCoroutine()
        {
            int seconds = -1;
            while (true)
            {
                if (_offer.secondsLeft == null)
                {
                    timerText.text = string.Empty;
                    break;
                }

                if (_offer.secondsLeft != null && _offer.secondsLeft <= 0.0)
                {
                    timerText.text = Localization.GetMessage("BundleOfferPopup.OfferEnd");
                    break;
                }

                int newSeconds = (int) _offer.secondsLeft.Value;
                if (newSeconds != seconds)
                {
                    seconds = newSeconds;
                    timerText.text = string.Format(Localization.GetMessage("BundleOfferPopup.Remained"), Utilities.MakeTime(seconds));
                }

                yield return null;
            }
        }
        
        /// <summary>
        /// Uses the first product that is available and whose Id equals _offer.product. The buy
        /// button is enabled even without a match, so OnBuyTap handles that case.
        /// </summary>
        protected override IEnumerator OnShowcaseLoaded(IapShowcase showcase)
        {
            if (showcase!=null && showcase.IsSuccessful)
            {
                foreach (IapShowcaseProduct availableProduct in showcase.Products)
                {
                    if (availableProduct.IsAvailable && availableProduct.Id == _offer.product)
                    {
                        priceText.text = string.Format(
                            Localization.GetMessage("BundleOfferPopup.BuyFor"),
                            availableProduct.Product.PriceText);
                        _platformProductId = availableProduct.Product.Id;
                        break;
                    }
                }
            }

            if (_platformProductId == null)
            {
                priceText.text = Localization.GetMessage("BundleOfferPopup.Unavailable");
                priceText.color = CommonUI.current.uiDarkGrayColor;
            }

            buyButton.ShouldReceiveInput = true;
            buyButton.Tap = OnBuyTap;

            return null;
        }

        private void OnBuyTap(PPButtonBase obj)
        {
            // The alert names the first blocker in this order: IapManager reporting payments
            // impossible, then a missing, failed or disallowed showcase, then no matched product.
            if (!GlobalSingleton<IapManager>.current.CanMakePayments)
            {
                AlertPopup.Create(Localization.GetMessage("BundleOfferPopup.PurchaseDisable"));
            }
            else if (_showcase == null || !_showcase.IsSuccessful || !_showcase.IsAllowed)
            {
                AlertPopup.Create(Localization.GetMessage("BundleOfferPopup.PurchaseDisable1"));
            }
            else if (_platformProductId == null)
            {
                AlertPopup.Create(Localization.GetMessage("BundleOfferPopup.PurchaseDisableAtMoment"));
            }
            else
            {
                Buy(_platformProductId, _offer);
            }
        }
    }
}
