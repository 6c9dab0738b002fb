/*
 * Shows one creature offered by a shop event and buys it for gold. Configure resolves the
 * creature's metadata, hooks the button and subscribes to the player's unit-count and refill
 * events. These events lead through RefreshPreload to Refresh, which is called once the icon
 * textures are loaded. OnTap leads to GotUnit, which updates stock, shop event, player units,
 * action log and save. OnDestroy removes both subscriptions.
 */
using BravelandOnline.Core;
using LitJson;
using PPTech;
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using UnityEngine;
using RalteNex;

namespace BravelandOnline
{
	public class CreaturesShopUnitSlot : MonoBehaviour
	{
		public PPButtonBase button;

		public PPOpacityController unlockedOpacity;

		public PPSprite image;

		public PPTextMesh availableAmountLabel;

		public PPTextMesh currentCountLabel;

		public CostGroup cost;

		public PPOpacityController costOpacity;

		public PPTextMesh soldOutLabel;

		public PPTextMesh findLabel;

		public Material shadowedMaterialBase;

		public PPSprite iconLock;

		public Shop2Popup shopPopupPrototype;

		[NonSerialized]
		private CreatureMetadata _creature;

		private InfoCreature _icreature;

		private ShopEventBase _shopEvent;

		[NonSerialized]
		public Action OnChangeStateShop;

		public void Configure(InfoCreature creature, ShopEventBase shopEvent)
		{
			// _creature stays null when the InfoCreature is null or its name matches no metadata,
			// and Refresh then shows the slot as locked.
			this._creature = ((creature != null) ? CreatureMetadata.Find(creature.creatureName) : null);
			this._icreature = creature;
			this._shopEvent = shopEvent;
			this.button.Tap = new Action<PPButtonBase>(this.OnTap);
			this.availableAmountLabel.color = this.availableAmountLabel.color;
			if (this._creature != null)
			{
				PPTextMesh ppTextMesh = this.availableAmountLabel;
				Color? rarenessColor = CommonUI.current.GetRarenessColor(this._creature.rareness, true);
				ppTextMesh.color = ((rarenessColor == null) ? this.availableAmountLabel.color : rarenessColor.Value);
			}
			this.Refresh();
			Player.current.onUnitsCountChanged.AddListener(new Action<Player, PlayerUnitsCountChangedEventData>(this.OnUnitsCountChanged));
			Player.current.unitRefill.onRefresh.AddListener(new Action<UnitRefill>(this.OnRefresh));
		}

		private void RefreshPreload()
		{
			// Starts loading the icon animation. If the texture manager is still loading, the
			// refresh is put off until it finishes.
			if (this._creature)
			{
				this._creature.iconSpriteBundle.PreloadAnimation(this._creature.iconSprite);
			}
			if (!PPTextureManager.current.isLoading)
			{
				this.Refresh();
				return;
			}
			base.StartCoroutine(this.RefreshPreloadCoroutine());
		}

		private IEnumerator RefreshPreloadCoroutine()
		{
			// Checks again every frame and refreshes once loading has stopped.
			while (PPTextureManager.current.isLoading)
			{
				yield return null;
			}
			this.Refresh();
			yield break;
		}

		private void OnUnitsCountChanged(Player player, PlayerUnitsCountChangedEventData data)
		{
			if (!this._creature)
			{
				return;
			}
			// Ignores count changes for any other unit.
			if (data.unit.name != ((UnityEngine.Object)this._creature).name)
			{
				return;
			}
			this.RefreshPreload();
		}

		private void OnRefresh(UnitRefill refill)
		{
			this.RefreshPreload();
		}

		private void OnTap(PPButtonBase button)
		{
			CreatureMetadata creature = this._creature;
			// Does nothing without metadata, without an offer, or when the shop's stock is used
			// up.
			if (!creature || this._icreature == null || this._icreature.amount <= 0)
			{
				return;
			}
			PlayerUnitData avaliableUnit = Player.current.GetAvaliableUnit(this._creature.className);
			// A creature that is locked, or that the player has no available units of, opens the
			// shop popup and does not buy.
			if (!this._creature.CheckUnlockedForPlayer() || avaliableUnit == null || avaliableUnit.amount <= 0)
			{
				Popup.Spawn(this.shopPopupPrototype);
				return;
			}
			// The price is taken from the offer's starting and remaining stock.
			int cost = creature.GetCurrentCost(this._icreature.startAmount, this._icreature.amount);
			if (!Player.current.SpendGold(cost))
			{
				// Passes how much gold is missing. The callback tries to spend the full cost again
				// and completes the purchase only if that works.
				CurrencyShopPopup.ShowNotEnoughGold(cost - Player.current.gold, creature.className, delegate
				{
					if (Player.current.SpendGold(cost))
					{
						this.GotUnit(cost);
					}
				});
				return;
			}
			this.GotUnit(cost);
		}

		private void GotUnit(int cost)
		{
			// Takes one from the shop's stock before the event and popup are refreshed, so both
			// see the new count.
			this._icreature.amount--;
			this._shopEvent.RefreshState();
			if (this.OnChangeStateShop != null)
			{
				this.OnChangeStateShop();
			}
			Player.current.AddUnits(this._creature, 1, false);
			// Logs the purchase with the gold as a negative amount.
			Player.current.LogAction("buy.unitmap", new JObject
			{
				{
					"unit",
					new JObject
					{
						{
							"id",
							this._creature.className
						},
						{
							"count",
							1
						}
					}
				},
				{
					"gold",
					-cost
				}
			});
			Player.current.Save(false);
			this.Refresh();
		}

		private void Refresh()
		{
			// No metadata: the lock icon shows, the unlocked content is hidden and the button is
			// disabled.
			if (!this._creature)
			{
				this.unlockedOpacity.opacity = 0f;
				this.iconLock.opacity = 1f;
				this.button.IsEnabled = false;
				this.findLabel.text = string.Empty;
				return;
			}
			this.iconLock.opacity = 0f;
			this.image.ChangeBundle(this._creature.iconSpriteBundle, this._creature.iconSprite);
			PlayerUnitData avaliableUnit = Player.current.GetAvaliableUnit(this._creature.className);
			// The same check as in OnTap, so the unlocked layout and the buy path agree.
			if (this._creature.CheckUnlockedForPlayer() && avaliableUnit != null && avaliableUnit.amount > 0)
			{
				this.findLabel.text = string.Empty;
				this.unlockedOpacity.opacity = 1f;
				this.availableAmountLabel.text = "x" + this._icreature.amount.ToString();
				if (this._creature != null)
				{
					PPTextMesh ppTextMesh = this.availableAmountLabel;
					Color? rarenessColor = CommonUI.current.GetRarenessColor(this._creature.rareness, true);
					ppTextMesh.color = ((rarenessColor == null) ? this.availableAmountLabel.color : rarenessColor.Value);
				}
				this.image.ChangeMaterial(null, true);
				PlayerUnitData avaliableUnit2 = Player.current.GetAvaliableUnit(this._creature.name);
				int num = (avaliableUnit2 == null) ? 0 : avaliableUnit2.amount;
				bool isEnabled;
				// The flag is true when the player already holds the maximum. The button is then
				// disabled and the label shows the maximum message instead of count/max.
				if (num >= this._creature.GetMaxCreatures())
				{
					this.currentCountLabel.text = Localization.GetMessage("StoreUnitSlot.ContentUnlockedMaximum4");
					isEnabled = true;
				}
				else
				{
					this.currentCountLabel.text = string.Concat(new object[]
					{
						num,
						"/",
						this._creature.GetMaxCreatures()
					});
					isEnabled = false;
				}
				// A stock of 0 shows the sold-out label, hides the cost and disables the button,
				// whatever the count.
				if (this._icreature.amount == 0)
				{
					this.button.IsEnabled = false;
					this.soldOutLabel.opacity = 1f;
					this.costOpacity.opacity = 0f;
					return;
				}
				this.button.IsEnabled = !isEnabled;
				this.soldOutLabel.opacity = 0f;
				this.costOpacity.opacity = 1f;
				this.cost.Set(this._creature.GetCurrentCost(this._icreature.startAmount, this._icreature.amount));
			}
			else
			{
				this.findLabel.text = Localization.GetMessage("SpellsHeroSlot.ContentLockedSearch0");
				this.unlockedOpacity.opacity = 0f;
				// A locked creature keeps the button enabled and shows its icon shadowed; tapping
				// it opens the shop popup from OnTap.
				this.button.IsEnabled = true;
				this.image.ChangeMaterial(this.shadowedMaterialBase, true);
			}
		}

		private void OnDestroy()
		{
			Player.current.onUnitsCountChanged.RemoveListener(new Action<Player, PlayerUnitsCountChangedEventData>(this.OnUnitsCountChanged));
			Player.current.unitRefill.onRefresh.RemoveListener(new Action<UnitRefill>(this.OnRefresh));
		}
	}
}
