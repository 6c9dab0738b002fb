/*
 * Drives one row of the crafting list. Configure shows a recipe's title, attributes and costs.
 * FillResourcesCost calls back into the ICraftingCostContainer methods, which merge the costs into
 * _resourceCost. Configure then either spawns a resource button per cost or shows a price, and
 * starts the cooldown timer. A craft tap passes through confirmation prompts to Craft. Craft runs
 * the CraftingSession, logs what was spent, restarts the timer and refreshes the costs and price.
 * The row listens to the player's onItemsChanged from Configure until OnDestroy, to keep the
 * owned-amount label current.
 */
using System.Collections;
using System.Collections.Generic;
using PPTech;
using UnityEngine;
using LitJson;
using BravelandOnline.Core;
using RalteNex;

namespace BravelandOnline {

	public class CraftItemsPopupItem : MonoBehaviour, ICraftingCostContainer {

		public PPSprite itemImage;
        public PPTextMesh title;
		public PPTextMesh description;
		public PPTextMesh descriptionEffects;
		public PPTextMesh timeLabel;
		public CraftItemsPopupResourceButton buttonPrototype;
		public Transform buttonContainer;
		public float buttonSpacing;
		public PPOpacityController leadershipController;
		public PPSprite leadershipOneIcon;
		public PPTextMesh leadershipOneText;
		public PPSprite leadershipTwoIcon;
		public PPTextMesh leadershipTwoText;
		public PPOpacityController opacityController;
		public PPSprite infoSprite;
		public PPButtonBase infoButton;
		public PPButtonBase craftButton;
		public Color diamondColor;
		public PPSprite buyIcons;
		public PPOpacityController craftOpacity;
		public PPOpacityController buyOpacity;
		public PPOpacityController getOpacity;
		public PPTextMesh buyPriceText;
		public PPOpacityController amountOpacity;
		public PPTextMesh amountLabel;
		public CraftItemsPopup itemsPopup;
		public BlessingPopup popupPrototype;

		[System.NonSerialized]
		public CraftingRecipe recipe;
		public int itemId;

		/// <summary>
		/// This list is filled only through AddCost and EnsureCapacity. It is also handed to
		/// CraftingSession.Craft and the resource buttons.
		/// </summary>
		List<CraftingResourceCost> _resourceCost;
		List<CraftItemsPopupResourceButton> _listButtons;

		/// <summary>
		/// Holds null whenever no timer is running. TimerCoroutine clears it itself when it
		/// finishes.
		/// </summary>
		IEnumerator _timerCoroutine;

		public void Configure(CraftingRecipe recipe) {
			this.recipe = recipe;

			recipe.ConfigureLargeSprite(itemImage);
			title.text = recipe.title;

			CraftingRecipeResource recipeResource = recipe as CraftingRecipeResource;
			// For example, a target amount of 3 appends " (x3)" in blue to the title.
			if (recipeResource != null && recipeResource.target.amount > 1)
				title.text += string.Format(" (<color=#005092>x{0}</color>)", recipeResource.target.amount);

			//Reset services controllers.

			craftOpacity.opacity = 0;
			getOpacity.opacity = 0;
			buyOpacity.opacity = 0;
			this.recipe.SetTitleColor(title, diamondColor);

			//Set costs.

			_resourceCost = new List<CraftingResourceCost>();
			// Must follow the list's creation, because this call feeds its entries back through
			// AddCost.
			recipe.FillResourcesCost(this);

			//Player level determines whether crafting is available.

			leadershipController.opacity = 0;
			// Below minLevel, only the craft button is disabled. No attributes, cost buttons,
			// price or timer are set up, but the description, hint and amount label still are.
			if (Core.Player.current.level >= recipe.minLevel) {

				var recipeItem = recipe as CraftingRecipeItemBase;
				if (recipeItem != null && recipeItem.item != null) {
					var attributes = new List<ItemAttributeIcon>();
					recipeItem.FillAttributeIcons(attributes, null);
					// A single attribute goes into the second slot with the first blanked. With
					// two or more attributes, only the first two are shown.
					if (attributes.Count == 1) {
						leadershipController.opacity = 1;
						leadershipOneIcon.Play(string.Empty);
						leadershipOneText.text = string.Empty;
						leadershipTwoIcon.Play(attributes[0].icon);
						leadershipTwoText.text = attributes[0].value;
					}

					if (attributes.Count >= 2) {
						leadershipController.opacity = 1;
						leadershipOneIcon.Play(attributes[0].icon);
						leadershipOneText.text = attributes[0].value;
						leadershipTwoIcon.Play(attributes[1].icon);
						leadershipTwoText.text = attributes[1].value;
					}
				}

				craftButton.IsEnabled = true;

                // Blessing recipes open the blessing popup instead of the prompt-and-craft path in
                // OnCraftTap.
                if (recipe is CraftingRecipeBlessing) {
                    craftButton.Tap = (b) => {                        
                        Popup.Spawn(popupPrototype);
                    };
                }
                else {
				    craftButton.Tap = OnCraftTap;
                }

				//Setup requirements or buy price button.

				if(_resourceCost.Count > 0) {
					craftOpacity.opacity = 1;

					_listButtons = new List<CraftItemsPopupResourceButton>(_resourceCost.Count);

					Vector3 offset = Vector3.zero;
					for (int i = 0; i < _resourceCost.Count; i++) {
						var item = Instantiate(buttonPrototype);

						// Buttons run left to right, buttonSpacing apart; the third button sits at
						// x = 2 * buttonSpacing.
						item.transform.AttachTo(buttonContainer, offset);
						offset.x += buttonSpacing;

						// Chaining the button's controller to the row's lets a fade of the row
						// carry over to its buttons.
						item.opacityController.opacityController = opacityController;
						item.Configure(_resourceCost[i]);

						_listButtons.Add(item);
					}
				}
				else {
					buyOpacity.opacity = 1;

					// Only diamond prices set the icon and price text here.
					if(recipe.cost.currency == GameCurrency.Diamonds) {
						buyIcons.Play("diamond");

						buyPriceText.text = recipe.cost.value.ToString();
					}

					var recipeBlessing = recipe as CraftingRecipeBlessing;
					if (recipeBlessing) {
						buyOpacity.opacity = 0;
						getOpacity.opacity = 1;

						description.gameObject.SetActive(true);
						description.text = recipeBlessing.description;
					}
				}

				//Start timer coroutine.

				StartCoroutine(_timerCoroutine = TimerCoroutine());
            }
			else {
				craftButton.IsEnabled = false;
            }

			this.recipe.SetDescription(description);
			this.recipe.SetDescriptionEffect(descriptionEffects);

			//Setup hint.

			infoSprite.opacity = recipe.hasHint ? 1 : 0;
			// The cast gives both branches of the conditional a common type. With no hint, the
			// button has no handler and receives no input.
			infoButton.Tap = recipe.hasHint ? OnInfoTap : (System.Action<PPButtonBase>)null;
			infoButton.ShouldReceiveInput = recipe.hasHint;

            // Called once directly so the amount label is correct before the first change event
            // arrives.
            OnItemsChanged(Core.Player.current, null);

			Core.Player.current.onItemsChanged.AddListener(OnItemsChanged);
		}

		/// <summary>
		/// First applies the current cooldown to the label and buttons through RefreshTime, then
		/// exits at once if crafting is already available. Otherwise it counts down locally from
		/// SecondsToCraft using frame time, rather than querying again. The label cleared just
		/// above is rewritten in the same frame. For example, 90.4 s left shows MakeTime(90). When
		/// the count reaches zero, RefreshTime runs again to re-enable the buttons.
		/// </summary>
		IEnumerator TimerCoroutine() {
			RefreshTime();

			timeLabel.text = string.Empty;
			if(recipe == null || recipe.AvailableCraft()) {
                _timerCoroutine = null;
                yield break;
			}

			var seconds = recipe.SecondsToCraft();
			while(true) {
				timeLabel.text = string.Format(Localization.GetMessage("CraftItemsPopupItem.CraftNotAvailable"), Utilities.MakeTime(Mathf.RoundToInt(seconds)));

				if (seconds <= 0) {
                    _timerCoroutine = null;
                    timeLabel.text = string.Empty;
                    RefreshTime();

                    yield break;
				}
				
				yield return null;
				seconds -= Time.deltaTime;
			}
		}

        /// <summary>
        /// While the recipe is cooling down, the craft button and every cost button are disabled
        /// and the cost group is hidden. All of them come back once the seconds reach zero.
        /// </summary>
        void RefreshTime() {
            var seconds = recipe.SecondsToCraft();
            timeLabel.text = seconds <= 0 ? string.Empty : string.Format(Localization.GetMessage("CraftItemsPopupItem.CraftNotAvailable"), Utilities.MakeTime(Mathf.RoundToInt(seconds)));
            craftButton.IsEnabled = seconds <= 0;

			if(_listButtons != null && _listButtons.Count > 0) {
				craftOpacity.opacity = seconds <= 0 ? 1 : 0;

				for (int i = 0; i < _listButtons.Count; i++) {
					_listButtons[i].button.IsEnabled = seconds <= 0;
				}
			}
        }

		private void OnDestroy() {
			// Pairs with the AddListener at the end of Configure.
			Core.Player.current.onItemsChanged.RemoveListener(OnItemsChanged);
		}
		
		/// <summary>
		/// Rebuilds the cost list from the recipe and reconfigures the existing buttons in place.
		/// Only the first min(buttons, costs) entries are reapplied, and no buttons are created or
		/// destroyed here.
		/// </summary>
		void RefreshResourceButtons() {
			_resourceCost.Clear();
			recipe.FillResourcesCost(this);
            if (_listButtons != null)
            {
                for (int i = 0; i < Mathf.Min(_listButtons.Count, _resourceCost.Count); i++)
                {
                    _listButtons[i].Configure(_resourceCost[i]);
                }
            }
		}

		void RefreshBuyPrice() {
			if(recipe.cost.currency == GameCurrency.Diamonds)
				buyPriceText.text = recipe.cost.value.ToString();
		}

		/// <summary>
		/// The owned amount is shown only when it is positive; zero hides the label.
		/// </summary>
		void OnItemsChanged(Core.Player player, PlayerItemData item) {
			var amount = recipe.GetProductAmount();
			if(amount > 0) {
				amountOpacity.opacity = 1;
				amountLabel.text = amount.ToString();
			}
			else {
				amountOpacity.opacity = 0;
			}
		}

		void OnInfoTap(PPButtonBase button) {
			recipe.ShowHint();
		}

		/// <summary>
		/// Prompt order: a recipe with no resource cost asks to buy it at its price. One with
		/// resource costs and a nonzero price asks to create it at that price. Otherwise, great
		/// recipes ask for confirmation by title, and the rest craft at once.
		/// </summary>
		void OnCraftTap(PPButtonBase button) {
			if (recipe == null || !recipe.AvailableCraft())
				return;

			if (_resourceCost.Count == 0) {
				var popup = PromptPopup.Create(string.Format(Localization.GetMessage("CraftItemsPopupItem.BuyItem"), recipe.cost.ToString()));

				popup.onResult = (p) => {
					if(p.result == PromptPopupResult.Yes)
						StartCoroutine(Craft());
				};
				return;
			}

            if (_resourceCost.Count > 0) {
                if (recipe.cost.value > 0) {
                    var popup = PromptPopup.Create(string.Format(Localization.GetMessage("CraftItemsPopupItem.CreateItem"), recipe.cost.ToString()));

                    popup.onResult = (p) => {
                        if (p.result == PromptPopupResult.Yes)
                            StartCoroutine(Craft());
                    };

                    return;
                }
            }

			if (recipe.isGreat) {
				var popup = PromptPopup.Create(string.Format(Localization.GetMessage("CraftItemsPopupItem.SureToCreate"), recipe.title));

				popup.onResult = (p) => {
					if(p.result == PromptPopupResult.Yes)
						StartCoroutine(Craft());
				};
			}
			else {
				StartCoroutine(Craft());
            }
		}

		/// <summary>
		/// A null session means the resources were insufficient, so only an alert appears. The
		/// session's routine is stepped manually with MoveNext, so logging runs only after it
		/// completes.
		/// </summary>
		IEnumerator Craft() {
			IEnumerator craftRoutine;
			bool refreshCost;

			// refreshCost comes from this call. After a routine completes, it is replaced by
			// session.rebuildCost.
			var session = CraftingSession.Craft(recipe, _resourceCost, out craftRoutine, itemsPopup, itemId, out refreshCost);
			if (session == null) {
				
				AlertPopup.Create(Localization.GetMessage("CraftItemsPopupItem.NotEnoughResources"));
			}
			else {
				if(craftRoutine != null) {
					while (craftRoutine.MoveNext())
						yield return craftRoutine.Current;

					//Currency spent.
					JObject log;
					if (session.log == null) {
						log = new JObject();
						log["recipe"] = recipe.name;
					}
					else {
						log = session.log;
					}
					// The price is subtracted from the value already in the log under the currency
					// key. For a 50-diamond recipe with 0 logged, the log records -50.
					if (recipe.cost.value != 0) {
						string currencyName = recipe.cost.currency == GameCurrency.Diamonds? "diamonds" : "gold";
						log[currencyName] = log.Int(currencyName) - recipe.cost.value;
					}

					//Spend non blocked recources.
					if (recipe.spendImmediately) {
						for (int i = 0; i < _resourceCost.Count; i++) {
							var pair = _resourceCost[i];
							// Negative amounts record consumption; a cost of 3 is logged as -3.
							pair.resource.Log(log, -pair.amount);
						}
						Core.Player.current.LogAction("craft", log);
					}
					refreshCost = session.rebuildCost;
				}

				// Restarting the timer shows any cooldown that the craft just began.
				if(_timerCoroutine != null) {
					StopCoroutine(_timerCoroutine);
				}
				StartCoroutine(_timerCoroutine = TimerCoroutine());
			}

			if(refreshCost)
				RefreshResourceButtons();

			RefreshBuyPrice();
		}
		
		/// <summary>
		/// Grows the list so that capacity more entries fit beyond the current count. It never
		/// shrinks the list.
		/// </summary>
		void ICraftingCostContainer.EnsureCapacity(int capacity) {
			if(_resourceCost.Capacity < _resourceCost.Count + capacity) {
				_resourceCost.Capacity = _resourceCost.Count + capacity;
			}
		}
		
		/// <summary>
		/// Costs with the same resource type and id merge into one entry. Adding 3 and then 2 of a
		/// resource yields a single cost of 5. The pair is written back so the change persists even
		/// if CraftingResourceCost is a value type.
		/// </summary>
		void ICraftingCostContainer.AddCost(CraftingResource resource, int amount) {
			for (int i = 0; i < _resourceCost.Count; i++) {
				var pair = _resourceCost[i];
				if (pair.resource.type == resource.type && pair.resource.id == resource.id) {
					pair.amount += amount;
					_resourceCost[i] = pair;
					return;
				}
			}
			_resourceCost.Add(new CraftingResourceCost(resource, amount));
		}
	}
}
