/*
 * Runs the shop tile for the normal chest, which Start reads from Player.current.chestNormal.
 * Start and Update switch the tile between a cost view while the chest is available and a
 * countdown while it is not. The tile is locked for players below level 8. A tap goes through
 * OnTap to GetChestResult, which consumes the chest, spawns a result popup and saves the player.
 * The popup's level-up callback closes the enclosing Shop2Popup and forwards to that popup's
 * onLevelUp.
 */
using System.Collections;
using BravelandOnline.Core;
using RalteNex;
using UnityEngine;

namespace BravelandOnline
{
    public class Shop2ChestNormal : MonoBehaviour
    {
        public PPSpriteButton button;
        public CostGroup cost;
        public TimerGroup timer;
        public Shop2ChestResultPopup resultPopupPrototype;
        public PPOpacityController unlockedOpacity;
        public PPTextMesh lockedLabel;
        public PPSprite costIconGold;
        public PPSprite costIconDiamonds;

        private BravelandOnline.Core.ChestNormal _chest;
        /// <summary>
        /// Availability as seen on the previous frame. Update compares against it, so opacity,
        /// button state and cost are reset only when availability flips.
        /// </summary>
        private bool _isAvailable;

        private void Start()
        {
            _chest = Player.current.chestNormal;

            _isAvailable = _chest.isAvailable;
            // Only one of timer and cost is visible. The one that matches availability gets
            // opacity 1 and the other gets 0.
            timer.GetComponent<PPOpacityController>().opacity = !_isAvailable ? 1f : 0f;
            cost.GetComponent<PPOpacityController>().opacity = _isAvailable ? 1f : 0f;
            if (_isAvailable) {
                cost.Set(_chest.cost);
            } else {
                timer.Set(_chest.secondsToChest);
            }

            // Below level 8 the lock label shows the localized template formatted with 8, and the
            // button stays disabled whatever the availability.
            if (Player.current.level >= 8)
            {
                unlockedOpacity.opacity = 1;
                lockedLabel.opacity = 0;
                button.IsEnabled = _isAvailable;
            }
            else
            {
                unlockedOpacity.opacity = 0;
                lockedLabel.opacity = 1;
                var template = Localization.GetMessage("Shop2ChestNormal.AvailableFrom");
                lockedLabel.text = string.Format(template, 8);
                button.IsEnabled = false;
            }

            button.Tap = OnTap;
        }

        private void Update()
        {
            var currentAvailable = _chest.isAvailable;

            // The gold and diamond cost icons are toggled every frame from enableForGold, so
            // exactly one of them is active.
            costIconGold.gameObject.SetActive(_chest.enableForGold);
            costIconDiamonds.gameObject.SetActive(!_chest.enableForGold);

            if (currentAvailable != _isAvailable) {
                _isAvailable = currentAvailable;
                timer.GetComponent<PPOpacityController>().opacity = !currentAvailable ? 1f : 0f;
                cost.GetComponent<PPOpacityController>().opacity = currentAvailable ? 1f : 0f;
                button.IsEnabled = currentAvailable;
                if (currentAvailable) {
                    cost.Set(_chest.cost);
                }
            }
            // While the chest is unavailable the countdown is refreshed every frame, not only when
            // availability changes.
            if (!currentAvailable) {
                timer.Set(_chest.secondsToChest);
            }
        }

        private void OnTap(PPButtonBase button)
        {
            // Availability and level are checked again at tap time instead of relying on the
            // button's enabled state.
            if (_chest.isAvailable && Player.current.level >= 8)
            {
                if (!_chest.CheckCost())
                {
                    // When the cost check fails, ShowNotEnough receives a callback that starts the
                    // same opening coroutine that a passing check starts.
                    _chest.cost.ShowNotEnough(_chest.id, () =>
                        StartCoroutine(GetChestResult())
                    );
                }
                else
                {
                    StartCoroutine(GetChestResult());
                }
            }
            
        }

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

        private IEnumerator GetChestResult()
        {
            yield return StartCoroutine(_chest.Consume());

            // If Consume leaves a null result, both the popup and the save are skipped.
            if (_chest.result != null)
            {
                var popup = Popup.Spawn(resultPopupPrototype);
                popup.onLevelUp = OnLevelUp;
                popup.results = _chest.result;

                Player.current.Save(false);
            }
            yield return null;
        }
    }
}
