/*
 * Builds the gold shop popup: one slot per entry in items, laid out in a centered row, plus a gold
 * counter kept in sync through the player's gold event. If no item list exists before
 * configuration, the list is filled from the player's picked units, and null entries become locked
 * slots. lockCount is shared with the slots: the appear sequence and each slot's buy and hint
 * coroutines raise it, and slots ignore taps while it is above zero. OnDestroy unsubscribes and
 * saves the player.
 */
using System.Collections;
using System.Collections.Generic;
using BravelandOnline.Core;
using LitJson;
using UnityEngine;
using RalteNex;

namespace BravelandOnline
{
    public class ShopPopup : Popup
    {
        public const string TutorialId = "shop";

        public Transform slots;
        public ShopPopupItemSlot slotPrototype;
        public ShopPopupItemSlot slotLockedPrototype;
        public float slotsSpacing;
        public PPButtonBase closeButton;
        public TextMesh goldText;
        public BattleTutorialMessageArrow tutorialMessagePrototype;
        public PPButtonBase armySelectButton;

        public IShopDelegate shopDelegate;

        private ShopPopupItemSlot[] _slots;
        private List<ShopItem> _items; 

        public List<ShopItem> items
        {
            // Merely reading items creates the list, and that stops OnConfigure from filling it
            // from the player, even if the list stays empty.
            get { return _items ?? (_items = new List<ShopItem>(5)); }
        }

        public int lockCount
        {
            get;
            set;
        }

        /// <summary>
        /// Redraws every slot, then the delegate if one is set. Slots call this after each purchase
        /// or hint, so enabled states follow the new gold total.
        /// </summary>
        public void Refresh()
        {
            foreach (var slot in _slots)
            {
                slot.Refresh();
            }

            if (shopDelegate != null)
            {
                shopDelegate.Refresh();
            }
        }

        /// <summary>
        /// Leaves only the close button accepting input. The buy coroutine calls this after a
        /// tutorial purchase.
        /// </summary>
        public void SetTutorialClose()
        {
            closeButton.ShouldReceiveInput = true;
            for (var i = 0; i < _slots.Length; ++i )
            {
                var slot = _slots[i];
                slot.buyButton.ShouldReceiveInput = false;
                slot.hintButton.ShouldReceiveInput = false;
            }
        }

        private void ConfigureForPlayer()
        {
            var player = Player.current;
            // Always adds 50 entries, one per display position mapped through
            // Tables.GetUnitSlotForDisplayOrder. An empty position adds null, which OnConfigure
            // turns into a locked slot.
            for (var i = 0; i < 50; ++i )
            {
                var unit = player.GetPickedUnit(Tables.GetUnitSlotForDisplayOrder(i));
                if (unit != null)
                {
                    items.Add(new PlayerUnitShopItem(unit));
                }
                else
                {
                    items.Add(null);
                }
            }
        }

        protected override void OnConfigure()
        {
            base.OnConfigure();

            if (_items == null)
            {
                ConfigureForPlayer();
            }

            var pos = slots.position;
            // Centers the row on slots.position. With 3 items and spacing 2 the slots sit at -2, 0
            // and +2 from the center.
            pos.x -= (items.Count - 1) * 0.5f * slotsSpacing;

            _slots = new ShopPopupItemSlot[items.Count];
            for (var i = 0; i < items.Count; ++i)
            {
                var slot = (ShopPopupItemSlot)Instantiate(items[i] != null ? slotPrototype : slotLockedPrototype, pos, Quaternion.identity);
                slot.transform.parent = slots;
                // Links each slot's opacity controller to the popup's own controller.
                slot.opacityController.opacityController = opacityController;
                pos.x += slotsSpacing;
                slot.popup = this;
                slot.item = items[i];
                _slots[i] = slot;
                slot.gameObject.SetActive(true);
                // Initialize runs only after popup and item are assigned and the object is active.
                slot.Initialize();
            }

            goldText.text = Player.current.gold.ToString();
            Player.current.onGoldChanged.AddListener(OnGoldChanged);
        }

        private void OnGoldChanged(Player player)
        {
            goldText.text = Player.current.gold.ToString();
        }

        protected override void OnOpen()
        {
            base.OnOpen();
            closeButton.Tap += CloseHandler;
            // Closes this popup and opens the popup component found on the object the button
            // references.
            armySelectButton.Tap = b =>
            {
                Close();
                Spawn(b.ObjectReference.GetComponent<Popup>());
            };
        }

        protected override void OnAppear()
        {
            List<ShopPopupItemSlotAnimation> appearList = null;
            for (var i = 0; i < _slots.Length; ++i)
            {
                var appearData = _slots[i].OnAppear();
                if (appearData.animation == null)
                    continue;
                if (appearList == null)
                {
                    appearList = new List<ShopPopupItemSlotAnimation>(_slots.Length);
                }
                // Inserts at the index returned by searching for priority + 1, taking its bitwise
                // complement when the search returns a negative not-found value.
                var j = appearList.BinarySearchFirst(appearData.priority + 1, a => a.priority, (a, b) => a - b);
                if (j < 0)
                {
                    j = ~j;
                }
                appearList.Insert(j, appearData);
            }

            if (appearList != null)
            {
                StartCoroutine(OnAppearCoroutine(appearList));
            }
        }

        /// <summary>
        /// Plays the collected animations one after another with 0.25 seconds between them. It
        /// holds lockCount for the whole sequence, so slot taps are ignored until it ends.
        /// </summary>
        private IEnumerator OnAppearCoroutine(List<ShopPopupItemSlotAnimation> appearList)
        {
            ++lockCount;
            for (var i = 0; i < appearList.Count; ++i)
            {
                if (i != 0)
                    yield return new WaitForSeconds(0.25f);
                var item = appearList[i];
                while (item.animation.MoveNext())
                {
                    yield return item.animation.Current;
                }
            }
            --lockCount;
        }

        protected override void OnDestroy()
        {
            Player.current.onGoldChanged.RemoveListener(OnGoldChanged);
            // Saves the player every time the popup is destroyed, after the gold listener is
            // removed.
            Player.current.Save(false);
            base.OnDestroy();
        }
    }
}
