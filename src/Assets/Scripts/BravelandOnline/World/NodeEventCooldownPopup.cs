/*
 * Popup for an event on a cooldown. While the event is locked it shows a countdown and the diamond
 * price to skip it; once unlocked it shows an available message and button. OnConfigure wires the
 * buttons and calls Refresh, which toggles the two groups of texts and starts or stops a per-frame
 * timer coroutine. The coroutine calls Refresh itself when the time runs out. Tapping the main
 * button either closes the popup with startBattle set, or asks the player to pay, spends the
 * diamonds, unlocks the cooldown, logs the action and closes with startBattle set.
 */
namespace BravelandOnline
{
    using System;
    using System.Collections;
    using BravelandOnline.Core;
    using LitJson;
    using PPTech;
    using UnityEngine;
    using RalteNex;

    public class NodeEventCooldownPopup : Popup
    {
        [SerializeField]
        private PPButtonBase _closeButton;

        [SerializeField]
        private PPTextMesh _waitText;

        [SerializeField]
        private TimerGroup _waitTimer;

        [SerializeField]
        private CostGroup _waitCost;

        [SerializeField]
        private PPTextMesh _title;

        [SerializeField]
        private PPTextMesh _availableText;

        [SerializeField]
        private PPTextMesh _availableButtonText;

        [SerializeField]
        private PPSpriteButton _button;

        /// <summary>
        /// Set just before Close on the two paths that lead to a battle, and left false otherwise.
        /// </summary>
        public bool startBattle { get; private set; }

        /// <summary>
        /// Must be set before the popup is configured, because Refresh reads it immediately.
        /// </summary>
        public CooldownEvent node { get; set; }

        public string availableText
        {
            set
            {
                _availableText.text = value;
            }
        }

        public string availableButtonText
        {
            set
            {
                _availableButtonText.text = value;
            }
        }

        public string waitText
        {
            set
            {
                _waitText.text = value;
            }
        }

        protected override void OnConfigure()
        {
            _closeButton.Tap = this.CloseHandler;
            _button.Tap = OnTap;

            Refresh();
        }

        /// <summary>
        /// Shows either the locked group (timer, wait text, cost) or the unlocked group (available
        /// texts), based on node.isUnlocked.
        /// </summary>
        private void Refresh()
        {
            bool unlocked = node.isUnlocked;
            _title.text = unlocked ? Localization.GetMessage("NodeEventCooldownPopup.ContentAvailable0") : Localization.GetMessage("NodeEventCooldownPopup.Wait");

            _waitTimer.GetComponent<PPOpacityController>().opacity = unlocked ? 0 : 1;
            _waitText.opacity = unlocked ? 0 : 1;
            _waitCost.GetComponent<PPOpacityController>().opacity = unlocked ? 0 : 1;
            _availableText.opacity = unlocked ? 1 : 0;
            _availableButtonText.opacity = unlocked ? 1 : 0;

            // Stopping the timer on unlock, and starting one only when none is running, keeps at
            // most one timer active.
            if (unlocked)
            {
                if (_timerCoroutine != null)
                {
                    StopCoroutine(_timerCoroutine);
                    _timerCoroutine = null;
                }
            }
            else if (_timerCoroutine == null)
            {
                StartCoroutine(_timerCoroutine = TimerCoroutine());
            }
        }

        private IEnumerator _timerCoroutine;

        private IEnumerator TimerCoroutine()
        {
            while (true)
            {
                // Remaining time is recomputed every frame from the event's UTC unlock time.
                var waitTime = node.unlockTimeUtc - DateTime.UtcNow;
                if (waitTime.TotalSeconds <= 0)
                {
                    // The field is cleared first so that Refresh does not stop this running
                    // coroutine. If the event still reads as locked, Refresh starts a fresh timer.
                    _timerCoroutine = null;
                    Refresh();
                    yield break;
                }

                // Display seconds are rounded, and the price uses whole minutes. For example,
                // 185.6 s shows 186 and is priced as 186 / 60 = 3 minutes.
                int secondsCount = Mathf.RoundToInt((float)waitTime.TotalSeconds);

                _waitTimer.Set(secondsCount);
                _waitCost.Set(Tables.GetTimerUnlockCost(secondsCount / 60));

                yield return null;
            }
        }

        /// <summary>
        /// When the event is already unlocked, the tap simply closes the popup for battle.
        /// </summary>
        private void OnTap(PPButtonBase button)
        {
            if (node.isUnlocked)
            {
                startBattle = true;
                this.Close();
                return;
            }

            var waitTime = node.unlockTimeUtc - DateTime.UtcNow;
            // Seconds are truncated here. For example, 185.6 s gives 185 and a price for 3 whole
            // minutes; both values are captured by the prompt callback below.
            int secondsCount = (int)waitTime.TotalSeconds;
            int cost = Tables.GetTimerUnlockCost(secondsCount / 60);

            // The message shows the price with the diamond noun form that PPText.Decline chooses
            // for that count.
            PromptPopup.Create(
                string.Format(
                    Localization.GetMessage("NodeEventCooldownPopup.OpenBattle"),
                    cost,
                    PPText.Decline(cost, Localization.GetMessage("NodeEventCooldownPopup.Diamond"), Localization.GetMessage("NodeEventCooldownPopup.DiamondGenitive"), Localization.GetMessage("NodeEventCooldownPopup.DiamondGenitivePlural"))), 1f, 1f)
                .onResult = p =>
            {
                    // Only an explicit Yes continues. If spending fails, the not-enough notice is
                    // shown and this popup stays open.
                    if (p.result != PromptPopupResult.Yes)
                    {
                        return;
                    }

                    if (!Player.current.SpendDiamonds(cost, "BoostPVEBattle", this.node.node.name))
                    {
                        DiamondShopPopup.ShowNotEnough();
                        return;
                    }

                    // After a successful charge, the cooldown is unlocked and the battle is
                    // flagged. The action is logged with the event's own fields plus the diamonds
                    // spent as a negative number and the seconds skipped, and then the popup
                    // closes.
                    node.UnlockCooldown();
                    startBattle = true;
                    var fields = new JObject();
                    var description = node.FillCooldownLog(fields);
                    fields["diamonds"] = -cost;
                    fields["cooldown"] = secondsCount;
                    Player.current.LogAction(description, fields);

                    this.Close();
                };
        }
    }
}
