/*
 * Drives one item slot in ShopPopup: it draws the item's icon, price, amount, comment and hint
 * button, and it runs the buy and hint flows. Start loads the icon and calls Refresh, which picks
 * the normal or sold-out layout. Refresh enables buying only when the item has stock, CanBeBought
 * is true, and the player can afford the cost cached by the last normal redraw. Taps are ignored
 * while the popup's lockCount is above zero. The buy and hint coroutines raise lockCount while the
 * item's own coroutine runs, then refresh the whole popup before releasing it.
 */
using System;
using System.Collections;
using BravelandOnline.Core;
using LitJson;
using PPTech;
using UnityEngine;
using RalteNex;

namespace BravelandOnline
{
    public class ShopPopupItemSlot : MonoBehaviour
    {
        public PPOpacityController opacityController;
        public PPSprite image;
        public PPOpacityController doneSprite;

        public TextMesh priceText;
        public PPButtonBase buyButton;
        public PPOpacityController buyOpacity;

        public PPTextMesh amountText;
        public PPOpacityController amountLabels;

        public PPOpacityController unitLabels;
        public PPTextMesh unitText;

        public PPSprite hintSprite;
        public PPSpriteButton hintButton;

        public PPSprite coinSprite;

        public ShopPopupItemSlotAmountAnimation amountAnimation;

        /// <summary>
        /// Assigned by ShopPopup before activation. When item is null, Start logs an error and
        /// leaves the buy button disabled.
        /// </summary>
        [NonSerialized]
        public ShopPopup popup;
        [NonSerialized]
        public ShopItem item;
        
        /// <summary>
        /// Cached by RefreshNormal. It serves as the affordability threshold in Refresh and as the
        /// amount OnBuyTap spends.
        /// </summary>
        private int _cost;
        /// <summary>
        /// Set only by ShowTutorialMessage. While it is set, the next completed purchase closes the
        /// arrow and restricts input to the close button.
        /// </summary>
        private BattleTutorialMessageArrow _msg;

        public virtual void Initialize()
        {
        }

        public virtual ShopPopupItemSlotAnimation OnAppear()
        {
            return default(ShopPopupItemSlotAnimation);
        }

        /// <summary>
        /// Places the tutorial arrow at the buy button, moved 5 units toward negative z.
        /// </summary>
        public void ShowTutorialMessage(BattleTutorialMessageArrow msg)
        {
            var p = buyButton.transform.position;
            p.z -= 5f;
            msg.transform.position = p;
            _msg = msg;
        }

        public virtual void Refresh()
        {
            if (item == null)
            {
                return;
            }

            // Any nonzero amount uses the normal layout, including negative values and the
            // unlimited default.
            if (item.amount != 0)
            {
                RefreshNormal();
            }
            else
            {
                RefreshSoldOut();
            }

            // The button is enabled only with stock, CanBeBought true, and gold of at least _cost.
            // With 40 gold and a cost of 50 it stays disabled.
            if (item.amount == 0 || !item.CanBeBought())
            {
                buyButton.IsEnabled = false;
                buyButton.Tap = null;
            }
            else if (Player.current.gold >= _cost)
            {
                buyButton.IsEnabled = true;
                buyButton.Tap = OnBuyTap;
            }
            else
            {
                buyButton.IsEnabled = false;
                buyButton.Tap = null;
            }
        }

        private void RefreshSoldOut()
        {
            image.opacity = 0f;
            doneSprite.opacity = 1f;
            buyOpacity.opacity = 0f;
            hintSprite.opacity = 0f;
            hintButton.IsEnabled = false;
            hintButton.Tap = null;
            unitLabels.opacity = 0f;
            amountLabels.opacity = 0f;
        }

        private void RefreshNormal()
        {
            image.opacity = 1f;
            doneSprite.opacity = 0f;
            buyOpacity.opacity = 1f;

            if (item.HasHint())
            {
                hintSprite.opacity = 1f;
                hintButton.IsEnabled = true;
                hintButton.Tap = OnHintTap;
            }
            else
            {
                hintSprite.opacity = 0f;
                hintButton.IsEnabled = false;
                hintButton.Tap = null;
            }

            var comment = item.GetComment();
            if (string.IsNullOrEmpty(comment))
            {
                unitLabels.opacity = 0f;
            }
            else
            {
                unitLabels.opacity = 1f;
                unitText.text = comment;
            }

            var amount = item.amount;
            // Negative amounts never show a number, even when the item asks for an amount label.
            if (item.hasAmountLabel && amount >= 0)
            {
                amountText.text = amount.ToString();
                amountLabels.opacity = 1f;
            }
            else
            {
                amountLabels.opacity = 0f;
            }

            doneSprite.opacity = amount != 0 ? 0f : 1f;

            _cost = item.GetCost();
            // A cost of 0 or less centers the localized free label and hides the coin.
            if (_cost > 0)
            {
                priceText.text = _cost.ToString();
                coinSprite.opacity = 1f;
            }
            else
            {
                priceText.anchor = TextAnchor.MiddleCenter;
                var priceTransform = priceText.transform;
                var priceTransformPosition = priceTransform.localPosition;
                priceTransformPosition.x = 0f;
                priceTransform.localPosition = priceTransformPosition;
                priceText.text = Localization.GetMessage("Shop.FreeSmall");
                coinSprite.opacity = 0f;
            }
        }

        void Start()
        {
            buyButton.IsEnabled = false;

            if (item == null)
            {
                Debug.LogError("No shop item");
                return;
            }

            var iconInfo = item.GetIcon();
            if (iconInfo.bundle != null && !string.IsNullOrEmpty(iconInfo.sprite))
            {
                image.ChangeBundle(iconInfo.bundle);
                image.Play(iconInfo.sprite);

                // The icon's scale is changed only when it differs from 1.
                if (iconInfo.scale != 1.0f)
                {
                    image.scale = new Vector2(iconInfo.scale, iconInfo.scale);
                }
            }

            Refresh();
        }

        private void OnBuyTap(PPButtonBase button)
        {
            // Ignored while an appear sequence, a purchase or a hint holds the popup lock.
            if (popup.lockCount > 0)
                return;

            var player = Player.current;
            // When SpendGold returns false, nothing is bought and the whole popup is redrawn.
            if (!player.SpendGold(_cost))
            {
                popup.Refresh();
                return;
            }

            // Keeps the amount from before the purchase for the animation. Only positive stock is
            // decreased.
            var originalAmount = item.amount;
            if (originalAmount > 0)
            {
                item.DecreaseAmount(1);
            }

            var log = new JObject(2);
            // Records the gold change as a negative number, for example -50 for a cost of 50,
            // alongside the item's own log.
            log.Add("gold", (JValue)(-_cost));
            log.Add("item", item.GetLog());
            player.LogAction("shop.buy", log);
            StartCoroutine(Buy(originalAmount));
        }

        private void OnHintTap(PPButtonBase button)
        {
            if (popup.lockCount > 0)
                return;
            StartCoroutine(Hint());
        }

        private IEnumerator Buy(int originalAmount)
        {
            ++popup.lockCount;

            var coroutine = item.Buy();
            if (coroutine != null)
            {
                while (coroutine.MoveNext())
                {
                    yield return coroutine.Current;
                }
            }

            var newAmount = item.amount;
            // When the amount changed and can be displayed, a copy of amountAnimation shows the
            // old number fading and growing over the label.
            if (newAmount != originalAmount && item.hasAmountLabel && newAmount >= 0)
            {
                var newAnimation = (ShopPopupItemSlotAmountAnimation)Instantiate(amountAnimation, amountText.transform.position, Quaternion.identity);
                newAnimation.opacityController.opacityController = amountLabels;
                newAnimation.label.text = originalAmount.ToString();
                newAnimation.gameObject.SetActive(true);
            }

            popup.Refresh();
            --popup.lockCount;

            // After a purchase during the tutorial, the arrow is closed and only the popup's close
            // button keeps accepting input.
            if (_msg != null)
            {
                _msg.Close();
                _msg = null;
                buyButton.ShouldReceiveInput = false;
                popup.SetTutorialClose();
            }
        }

        private IEnumerator Hint()
        {
            ++popup.lockCount;
            var coroutine = item.ShowHint();
            if (coroutine != null)
            {
                while (coroutine.MoveNext())
                {
                    yield return coroutine.Current;
                }
            }
            popup.Refresh();
            --popup.lockCount;
        }
    }
}
