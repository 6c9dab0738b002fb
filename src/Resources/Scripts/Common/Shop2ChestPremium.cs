/*
 * Runs the shop tile for the premium chest from Player.current.chestPremium. It shows a cost while
 * the chest is available and a countdown otherwise, and enables the button only while the chest is
 * available. A tap opens a yes/no prompt. On Yes the cost is checked: a failed check shows the
 * diamond shop's not-enough notice, and a passing one runs GetChestResult to consume the chest,
 * show the result popup and save. Unlike the normal chest, this tile has no level gate.
 */
using System.Collections;
using BravelandOnline.Core;
using RalteNex;
using UnityEngine;

namespace BravelandOnline
{
    public class Shop2ChestPremium : MonoBehaviour
    {
        public PPSpriteButton button;
        public CostGroup cost;
        public TimerGroup timer;
        public Shop2ChestResultPopup resultPopupPrototype;

        private Core.ChestPremium _chest;
        /// <summary>
        /// Last seen availability. Update rewrites the views only when the chest's current value
        /// differs from it.
        /// </summary>
        private bool _isAvailable;

        private void Start()
        {
            _chest = Player.current.chestPremium;

            _isAvailable = _chest.isAvailable;
            timer.GetComponent<PPOpacityController>().opacity = !_isAvailable ? 1f : 0f;
            cost.GetComponent<PPOpacityController>().opacity = _isAvailable ? 1f : 0f;
            if (_isAvailable) {
                cost.Set(_chest.cost);
            } else {
                timer.Set(_chest.secondsToChest);
            }

            button.IsEnabled = _isAvailable;
            button.Tap = OnTap;
        }

        private void Update()
        {
            var currentAvailable = _chest.isAvailable;

            if (currentAvailable != _isAvailable) {
                _isAvailable = currentAvailable;
                timer.GetComponent<PPOpacityController>().opacity = !currentAvailable ? 1f : 0f;
                cost.GetComponent<PPOpacityController>().opacity = currentAvailable ? 1f : 0f;
                button.IsEnabled = currentAvailable;
                if (currentAvailable) {
                    cost.Set(_chest.cost);
                }
            }
            // Runs every frame while the chest is unavailable so the countdown keeps moving.
            if (!currentAvailable) {
                timer.Set(_chest.secondsToChest);
            }
        }

        private void OnTap(PPButtonBase button)
        {
            // Checked again at tap time, so the prompt is created only while the chest is
            // available.
            if (_chest.isAvailable)
            {
                var popup = PromptPopup.Create(Localization.GetMessage("Shop2ChestPremium.BuyLegend"), 1, 1);
                popup.onResult = (pop) =>
                {
                    if (pop.result == PromptPopupResult.Yes)
                    {
                       // The cost is checked only after the Yes answer, and a failed check never
                       // starts Consume.
                       if (!_chest.CheckCost())
                       {
                           DiamondShopPopup.ShowNotEnough();
                       }
                       else
                       {
                           StartCoroutine(GetChestResult());
                       }
                    }
                };
            }
        }

        private IEnumerator GetChestResult()
        {
            yield return StartCoroutine(_chest.Consume());

            if (_chest.result != null)
            {
                var popup = Popup.Spawn(resultPopupPrototype);
                popup.onLevelUp = OnLevelUp;
                popup.results = _chest.result;

                Player.current.Save(false);
            }
            yield return null;
        }

        /// <summary>
        /// Passed to the result popup. It closes the enclosing Shop2Popup, if there is one, and
        /// then invokes that popup's onLevelUp when it is set.
        /// </summary>
        private void OnLevelUp()
        {
            var shop = GetComponentInParent<Shop2Popup>();
            if (shop)
            {
                shop.Close();
                if (shop.onLevelUp != null)
                {
                    shop.onLevelUp();
                }
            }
        }
    }
}
