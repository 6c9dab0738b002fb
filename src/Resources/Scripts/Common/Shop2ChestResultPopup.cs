/*
 * Popup that reveals chest rewards. OnConfigure sets the title from type, pulls every XP reward
 * out of results into one summed label, and builds a locked card plus a hidden result card for
 * each remaining entry in a centered row. Tapping a locked card runs OnSlotTap, which assigns the
 * next unrevealed result in list order and starts OpenSlotCoroutine to flip the locked card away
 * and the result card in. Revealing the last result starts ShowButtonCoroutine, which fades in the
 * close button. Closing fires the level-up and screen-refresh hooks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BravelandOnline.Core;
using RalteNex;
using UnityEngine;

namespace BravelandOnline
{
    public class Shop2ChestResultPopup : Popup
    {
        public Transform slots;
        public float slotsSpacing;
        public PPSprite slotLockedPrototype;
        public Shop2ChestResultSlot slotPrototype;
        public PPOpacityController expContainer;
        public PPTextMesh expLabel;
        public PPTextMesh tapLabel;
        public PPTextMesh titleLabel;
        public PPButtonBase button;
        public PPOpacityController buttonOpacity;

        [NonSerialized]
        public ChestResultType type;

        [NonSerialized]
        public List<ChestResult> results;

        /// <summary>
        /// Result cards in the same order as results. _nextSlot indexes into this array.
        /// </summary>
        [NonSerialized]
        private Shop2ChestResultSlot[] _resultSlots;

        /// <summary>
        /// Per-position state, indexed by the tapped locked card's Index. It pairs each locked card
        /// with the result card it ends up revealing.
        /// </summary>
        [NonSerialized]
        private Slot[] _slots;

        /// <summary>
        /// Number of results already handed out. Results are revealed in list order, whichever
        /// locked card the player taps.
        /// </summary>
        [NonSerialized]
        private int _nextSlot;

        protected override void OnPreConfigure()
        {
            // Keeps x and z and moves the popup to a fixed y before configuration.
            transform.localPosition = new Vector3(transform.localPosition.x, -21, transform.localPosition.z);
        }

        protected override void OnConfigure()
        {
            // Any type not listed falls through to the default title and info text.
            switch(type)
            {
            case ChestResultType.Spells:
                titleLabel.text = Localization.GetMessage("Shop2ChestResultPopup.TitleSpell");
                tapLabel.text = Localization.GetMessage("Shop2ChestResultPopup.InfoLabelSpell");
                break;
            case ChestResultType.Resources:
                titleLabel.text = Localization.GetMessage("Shop2ChestResultPopup.TitleResource");
                tapLabel.text = Localization.GetMessage("Shop2ChestResultPopup.InfoLabelResource");
                break;
            case ChestResultType.Random:
                titleLabel.text = Localization.GetMessage("Shop2ChestResultPopup.ChestRandom");
                tapLabel.text = Localization.GetMessage("Shop2ChestResultPopup.TapToGet");
                break;
            default:
                titleLabel.text = Localization.GetMessage("Shop2ChestResultPopup.Title0");
                tapLabel.text = Localization.GetMessage("Shop2ChestResultPopup.InfoLabel3");
                break;
            }
            
            // extract xp results
            var xp = 0;
            // Walks backwards so that RemoveAt(i) shifts only entries already visited. It removes
            // from the list object assigned to results, so the caller's list loses its XP entries
            // too. Example: [XP 10, Scroll, XP 5] gives xp 15 and leaves [Scroll].
            for (var i = results.Count - 1; i >= 0; --i)
            {
                var xpReward = results[i] as ChestResultXP;
                if (xpReward == null)
                {
                    continue;
                }

                xp += xpReward.amount;
                results.RemoveAt(i);
            }

            if (xp > 0)
            {
                expContainer.opacity = 1;
                expLabel.text = string.Format(Localization.GetMessage("BattleEnd.XP"), xp);
            } else {
                expContainer.opacity = 0;
            }

            _resultSlots = new Shop2ChestResultSlot[results.Count];
            _slots = new Slot[results.Count];

            var offset = Vector3.zero;
            // Centers the row. With 3 results and spacing 100, the cards sit at x = -100, 0 and
            // 100.
            offset.x = -0.5f * slotsSpacing * (results.Count - 1);

            for (var i = 0; i < results.Count; ++i)
            {
                var locked = Instantiate(slotLockedPrototype);
                var lockedTr = locked.transform;
                lockedTr.AttachTo(slots, offset);
                // Both cards share the popup's opacity controller so they fade with it. The result
                // card starts at opacity 0 under its locked card.
                locked.opacityController = opacityController;

                var lockedButton = locked.GetComponent<PPButtonBase>();
                lockedButton.Index = i;
                lockedButton.Tap = OnSlotTap;

                var slot = Instantiate(slotPrototype);
                slot.transform.AttachTo(slots, offset);
                slot.Configure(results[i]);
                slot.opacityController.opacityController = opacityController;
                slot.opacityController.opacity = 0;
                _resultSlots[i] = slot;
                // Only the locked transform is stored here. The result card for this position is
                // assigned on tap.
                _slots[i].locked = lockedTr;
                offset.x += slotsSpacing;
            }
            
            button.Tap = OnCloseTap;
        }

        private void OnSlotTap(PPButtonBase button)
        {
            // Ignores taps made before the popup has appeared, after every result has been handed
            // out, or on a position that is already open.
            if (!isAppeared || _nextSlot >= _resultSlots.Length || _slots[button.Index].opened) {
                return;
            }

            var slot = _resultSlots[_nextSlot];
            _nextSlot += 1;

            // Disables and unhooks the tapped card so it cannot be opened twice.
            button.IsEnabled = false;
            button.Tap = null;

            _slots[button.Index].slot = slot;
            _slots[button.Index].opened = true;
            // Marks the tap that hands out the last result. Only that tap's coroutine shows the
            // close button.
            _slots[button.Index].final = _nextSlot >= _resultSlots.Length;
            StartCoroutine(OpenSlotCoroutine(button.Index));
        }

        private void OnCloseTap(PPButtonBase button)
        {
            Close();
            // The level-up callback runs only when ShouldLevelUp returns a positive value and a
            // handler is set. The city screen and world map are notified when they exist.
            if (Player.current.ShouldLevelUp() > 0 && onLevelUp != null)
            {
                onLevelUp();
            }
            if (CityScreen.current)
            {
                CityScreen.current.WaitForLevelUp();
            }
            if (WorldMap.current)
            {
                WorldMap.current.RefreshState();
            }
        }

        private IEnumerator OpenSlotCoroutine(int index)
        {
            // Slot is a struct, so this is a copy. It is taken after OnSlotTap has filled in slot,
            // opened and final.
            var slot = _slots[index];
            var scale = Vector3.one;
            const float duration = 0.25f;

            var time = duration;
            // Time counts down from duration, so the locked card's x scale eases from 1 toward 0.
            while (time > 0f)
            {
                scale.x = Easings.easeOutCirc(0f, 1f, time / duration);
                slot.locked.localScale = scale;
                yield return null;
                time -= Time.deltaTime;
            }

            var tr = slot.slot.transform;
            // The result card is moved to the locked card's world position before the locked card
            // is destroyed.
            tr.position = slot.locked.position;
            slot.slot.opacityController.opacity = 1;
            Destroy(slot.locked.gameObject);

            time = 0f;
            while (time < duration)
            {
                scale.x = Easings.easeOutCirc(0f, 1f, time / duration);
                tr.localScale = scale;
                yield return null;
                time += Time.deltaTime;
            }
            // The loop exits before time reaches duration, so the scale is pinned to exactly 1
            // afterwards.
            tr.localScale = Vector3.one;

            if (slot.final) {
                StartCoroutine(ShowButtonCoroutine());
            }
        }

        private IEnumerator ShowButtonCoroutine()
        {
            const float duration = 0.5f;
            var time = 0f;
            while (time < duration)
            {
                var t = time / duration;
                buttonOpacity.opacity = t;
                tapLabel.opacity = 1 - t;
                yield return null;
                time += Time.deltaTime;
            }

            // The last frame may leave t below 1, so both opacities are pinned to their end
            // values.
            buttonOpacity.opacity = 1;
            tapLabel.opacity = 0;
        }

        public Action onLevelUp { get; set; }

        private struct Slot
        {
            public Transform locked;
            public Shop2ChestResultSlot slot;
            public bool opened;
            public bool final;
        }
    }
}
