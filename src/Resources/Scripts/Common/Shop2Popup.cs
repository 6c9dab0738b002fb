/*
 * Shop popup that lists unit refill slots and links to the army selection and store popups.
 * OnPreConfigure picks a two- or three-button top frame from player level and store config.
 * OnConfigure starts DoConfigure, which waits for the refill to refresh, builds the slot cards,
 * wires the buttons and the paid reroll, and registers a craft-popup listener that OnDestroy
 * removes. CheckLoading reports loading until DoConfigure finishes. Update keeps the countdown and
 * reroll cost current and starts a refill refresh whenever the refill flags that it needs one.
 */
using System;
using System.Collections;
using BravelandOnline.Core;
using LitJson;
using RalteNex;
using UnityEngine;

namespace BravelandOnline
{
    public class Shop2Popup : Popup
    {
        public PPButtonBase closeButton;
        public PPButtonBase armySelectButton;
        public PPSpriteButton updateRefillSlots;
        public PPSpriteButton storeButton;
        public PPSprite refillSpriteButton;

        public Transform refillSlots;
        public Transform contentUpdateButton;
        public GameObject updateRefillObject;
        public GameObject tripleTopFrame;
        public GameObject doubleTopFrame;

        /// <summary>
        /// Thresholds for CanToShowUpdateButton: the minimum player level, and the minimum count of
        /// available units in each rareness group.
        /// </summary>
        private const int RerollMinLevel = 12;
        private const int RerollMinCountCommon = 8;
        private const int RerollMinCountRare = 6;
        private const int RerollMinCountEliteLegend = 4;

        public float refillSpacing;
        public Shop2UnitRefillSlot refillSlotPrototype;
        public PPTextMesh refillRefreshLabel;
        public Shop2ChestFree chestFree;
        public PPTextMesh costUpdateRefillSlots;

        /// <summary>
        /// Invoked by the chest tiles' level-up handlers after they close this popup.
        /// </summary>
        [NonSerialized]
        public Action onLevelUp;

        [NonSerialized]
        private string _refillRefreshTemplate;

        /// <summary>
        /// Cleared in OnPreConfigure and set at the end of DoConfigure, so the base reports loading
        /// until slots and buttons are ready.
        /// </summary>
        private bool _isLoaded;
        protected override bool CheckLoading()
        {
            return !_isLoaded;
        }

        protected override void OnPreConfigure()
        {
            _isLoaded = false;
            var player = Player.current;
            // Read before anything writes the label, so its authored text becomes the format
            // template for the countdown.
            _refillRefreshTemplate = refillRefreshLabel.text;

            // The store is hidden below level 10, or when the store config exists and its
            // "enabled" flag is false. A missing config at level 10 or above keeps the store.
            if (player.level < 10
                || (player.cache.creatureDiamondsStore != null 
                    && player.cache.creatureDiamondsStore.Bool("enabled", false) == false))
            {
                tripleTopFrame.SetActive(false);
                doubleTopFrame.SetActive(true);
				
		        storeButton.gameObject.SetActive(false);
                storeButton.IsEnabled = false;

                // Moves and rescales the two remaining buttons to fixed positions for the
                // two-button frame.
                armySelectButton.transform.localPosition = new Vector3(120, 261, -2);
                refillSpriteButton.transform.localPosition = new Vector3(-134, 261, -2);
                armySelectButton.GetComponent<PPSprite>().scale = new Vector2(1, 1);
                refillSpriteButton.scale = new Vector2(1, 1);
            } else {
                tripleTopFrame.SetActive(true);
                doubleTopFrame.SetActive(false);

                storeButton.IsEnabled = true;
		        storeButton.gameObject.SetActive(true);
            }
        }

        private IEnumerator DoConfigure()
        {
            var refill = Player.current.unitRefill;

            // The slots are built only after the refresh coroutine completes, so they reflect the
            // refreshed refill.
            yield return StartCoroutine(refill.TryRefresh(false));
            
            // fill slots
            var pos = Vector3.zero;
            // The count is capped at the configured slot count. The row is centered: 4 slots with
            // spacing 50 sit at x = -75, -25, 25 and 75.
            var slotsCount = Mathf.Min(Player.current.cache.vars.unitRefillSlotsCount, refill.slots.Count);
            pos.x = -0.5f * refillSpacing * (slotsCount - 1);
            for (var i = 0; i < slotsCount; ++i)
            {
                var slot = Instantiate(refillSlotPrototype);
                slot.transform.AttachTo(refillSlots, pos);
                slot.transform.Find("Content").localScale = new Vector3(1,1,1);
                slot.GetComponent<AutoOpacityController>().opacityController = GetComponent<AutoOpacityController>();

                slot.Configure(refill.slots[i]);
                pos.x += refillSpacing;
            }

            if (CanToShowUpdateButton())
            {
            	updateRefillObject.SetActive(true);

            	if (Player.current.cache.vars.unitsRefillEnable)
            	{
            		// When rerolls are enabled, the countdown label moves inside the update
            		// button's content.
            		refillRefreshLabel.transform.AttachTo(contentUpdateButton, new Vector3(0, -12, -1));
            	}
              	
               	costUpdateRefillSlots.text = Player.current.unitRefill.costForUpdate.ToString();
            }
            else
            {
            updateRefillObject.SetActive(false);
            }
            refillRefreshLabel.text = string.Format(_refillRefreshTemplate, Utilities.MakeTime(refill.secondsToRefresh));
            closeButton.Tap = CloseHandler;
            armySelectButton.Tap = b =>
            {
                Close();
                // Both buttons close this popup and spawn the popup found on the tapped button's
                // ObjectReference.
                Popup.Spawn(b.ObjectReference.GetComponent<Popup>());
            };

            storeButton.Tap = b =>
            {
                Close();
                Popup.Spawn(b.ObjectReference.GetComponent<Popup>());
            };

            // The reroll button's visibility follows the refill flag alone. Its container,
            // updateRefillObject, follows CanToShowUpdateButton.
            updateRefillSlots.gameObject.SetActive(Player.current.cache.vars.unitsRefillEnable);

            updateRefillSlots.Tap = b =>
            {
                var cost = Player.current.unitRefill.costForUpdate;

                // The prompt is filled with the cost and the diamond noun declined for that
                // number. On Yes, a false result from SpendDiamonds shows the not-enough notice.
                // On success the refill is re-rolled and logged with its new slots.
                PromptPopup.Create(string.Format(Localization.GetMessage("Shop2Popup.ChangeUnit"), cost, cost.Decline(Localization.GetMessage("Common.Diamond"),Localization.GetMessage("Common.DiamondGenitive"), Localization.GetMessage("Common.DiamondGenitivePlural"))), 1, 1).onResult = p =>
                {
                    if (p.result == PromptPopupResult.Yes)
                    {
                        if (!Player.current.SpendDiamonds(cost, "UpdateUnitRefill", string.Empty))
                        {
                            DiamondShopPopup.ShowNotEnough();
                        }
                        else
                        {
                            Player.current.unitRefill.PaidRefresh();

                            Player.current.LogAction("buy.updateUnitRefill", Player.current.unitRefill.GetSlots());
                        }
                    }
                };
            };

            // Opening any craft popup closes this shop. OnDestroy removes this listener.
            Player.current.onCraftPopupOpen.AddListener(OnCraftPopupOpen);

            _isLoaded = true;
        }

        protected override void OnAppear()
        {
            chestFree.UpdateAccent();
        }

        protected override void OnClose()
        {
            chestFree.HideAccent();
        }

        protected override void OnConfigure()
        {
            StartCoroutine(DoConfigure());
        }

        private void OnCraftPopupOpen(Player player)
        {
            Close();
        }

        protected override void OnDestroy()
        {
            Player.current.onCraftPopupOpen.RemoveListener(OnCraftPopupOpen);
            base.OnDestroy();
        }
		private bool CanToShowUpdateButton()
		{
			// Counts available units by rareness and skips names without metadata. Any rareness
			// other than Common or Rare counts toward the elite/legend group.
			var creatures = Player.current.unitsAvailable;
			int common = 0;
			int rare = 0;
			int eliteLegend = 0;
			for (int i = 0; i < creatures.Count; i++)
			{
				var creature = CreatureMetadata.Find(creatures[i].name);
				if (creature == null)
				{
					continue;
				}

				if (creature.rareness == CreatureRareness.Common)
				{
					common++;
				}
				else if (creature.rareness == CreatureRareness.Rare)
				{
					rare++;
				}
				else
				{
					eliteLegend++;
				}
			}

            // All four conditions must hold. For example, level 12 with 8 common, 6 rare and only
            // 3 elite/legend units still hides the button.
            if (Player.current.level >= RerollMinLevel 
				&& common >= RerollMinCountCommon 
				&& rare >= RerollMinCountRare
				&& eliteLegend >= RerollMinCountEliteLegend)
			{
				return true;
			}

			return false;
		}

        private void Update()
        {
            // The label and cost are rewritten every frame so they track the timer and any change
            // in cost.
            refillRefreshLabel.text = string.Format(_refillRefreshTemplate, Utilities.MakeTime(Player.current.unitRefill.secondsToRefresh));
            costUpdateRefillSlots.text = Player.current.unitRefill.costForUpdate.ToString();

            if (Player.current.unitRefill.needRefresh){
                StartCoroutine(Player.current.unitRefill.TryRefresh(false));
                // The flag is cleared right after the refresh starts, so each request starts
                // exactly one refresh coroutine.
                Player.current.unitRefill.needRefresh = false;
            }
        }
    }
}
