/*
 * Displays one item of the bundle popup, bound to a single ComplexItemOffer. Configure sets the
 * icon, spell-slice progress, currency icon and hint button, and chooses the visible buy button:
 * buyButton for game-currency items, buyCashButton for items with a platform product, whose price
 * comes later through ConfigureBuyCashButton. Game-currency purchases are confirmed in a prompt,
 * paid for or checked, applied and logged here, and then the owning popup decides whether the
 * whole offer has ended. Cash purchases are forwarded to the popup's BuySlot. SetAmount and Block
 * come from the popup's server request, and both feed Refresh, which redraws the labels and button
 * states.
 */
using System.Collections;
using BravelandOnline.Core;
using FTRuntime;
using LitJson;
using RalteNex;
using UnityEngine;

namespace BravelandOnline
{
	public class ComplexBundleOfferPopupSlot : MonoBehaviour
	{
		public PPOpacityController opacityController;
		public PPSprite image;
		public SwfClip clip;
		public Material shadowedMaterialBase;
		public CostGroup cost;
		public PPOpacityController costOpacity;
		public PPTextMesh buyCashLabel;
		public PPTextMesh buySoldOutLabel;
		public PPTextMesh buyCashSoldOutLabel;
		public PPTextMesh amountLabel;
		public PPTextMesh countLabel;
		public PPTextMesh orLabel;
		public PPTextMesh percentLabel;
		//spell offer
		public PPTextMesh countSliceLabel;
		public GameObject newSlice;
		public GameObject slices;


		public PPSprite buyIcon;
		public PPButtonBase helpButton;
		public PPSpriteButton buyButton;
		public PPSpriteButton buyCashButton;

		/// <summary>
		/// Set by the popup in BuildSlots; it is not serialized, so it never comes from the prefab.
		/// </summary>
		[System.NonSerialized]
		public ComplexBundleOfferPopup complexBundlePopup;

		/// <summary>
		/// A missing offer or type counts as sold out, so such a slot never keeps a multiple offer
		/// open.
		/// </summary>
		public bool soldOut
		{
			get { return (_offer == null) || (_offer.type == null) || (_offer.amountBuy >= _offer.maxAmount); }
		}

		/// <summary>
		/// A missing offer or type counts as bought, so such a slot ends a single-choice offer in
		/// CheckEndOffer.
		/// </summary>
		public bool bought
		{
			get { return (_offer == null) || (_offer.type == null) || (_offer.amountBuy > 0); }
		}

		public bool isIapSupportRequired
		{
			get
			{
				return (_offer != null) && !string.IsNullOrEmpty(_offer.product);
			}
		}

		public string product
		{
			get
			{
				return _offer == null ? null : _offer.product;
			}
		}

		/// <summary>
		/// Zero without an offer; the popup only requests amounts for ids above zero.
		/// </summary>
		public int id
		{
			get
			{
				return _offer == null ? 0 : _offer.id;
			}
		}

		ComplexItemOffer _offer;
		string _platformProductId;
		/// <summary>
		/// Set by Block when the server amount cannot be confirmed, and cleared by SetAmount; while
		/// set, the cash button is disabled and shows Unavailable.
		/// </summary>
		bool _isBlocked;
		/// <summary>
		/// True only when a game cost exists with value 0; the cost group is then hidden and the
		/// free text shown instead.
		/// </summary>
		bool _isFree;

		/// <summary>
		/// With no offer or type this returns before touching the UI, so neither buy button is
		/// activated.
		/// </summary>
		public void Configure(ComplexItemOffer offer)
		{
			_offer = offer;
			if (_offer == null || _offer.type == null)
				return;

			_isBlocked = false;

			if (string.IsNullOrEmpty(_offer.product))
			{
				buyButton.gameObject.SetActive(true);
				buyButton.Tap = OnApplyButton;
			}
			else
			{
				buyCashButton.gameObject.SetActive(true);
			}
			_offer.type.SetIcon(image, clip, shadowedMaterialBase);

			//новый или сколько заклинание у персонажа
			if (_offer.type is ComplexBundleSpell)
			{
				// For a spell the player already owns, shows current slices against the slices
				// needed for the next level, or for maxLevel once that is reached; for example,
				// level 2 of max 5 shows sliceCount over levels[3].
				var currentSpell = Player.current.GetAvailableSpellNew(_offer.type.id);
				if (currentSpell != null)
				{
					slices.SetActive(true);
					var spell = Spell.Find(_offer.type.id);
					var maxLevel = spell.maxLevel;
					var currentSpellSliceCount = currentSpell.level >= maxLevel ? spell.levels[maxLevel] : spell.levels[currentSpell.level + 1];
					countSliceLabel.text = string.Format("<color=#{0}>{1}</color>/{2}", CommonUI.current.legendaryColor.ToHex(), currentSpell.sliceCount, currentSpellSliceCount);
				}
				else
				{
					newSlice.SetActive(true);
				}
			}


			var gameCost = _offer.GetGameCost();
			if (gameCost != null)
			{
				var type = gameCost.Value.currency == GameCurrency.Diamonds ? "diamond" : "coin";
				buyIcon.Play(type);
			}

			_isFree = gameCost != null && gameCost.Value.value == 0;

			if (_offer.type.hasHint)
			{
				helpButton.gameObject.SetActive(true);
				helpButton.IsEnabled = true;
				helpButton.Tap = b =>
				{
					if ((_offer == null) || (_offer.type == null))
						return;

					_offer.type.SetHint();
				};
			}

			Refresh();
		}

		/// <summary>
		/// The item offer is ended with its own accepted flag, while the popup ends the parent
		/// offer as accepted.
		/// </summary>
		public void EndOffer()
		{
			if (_offer == null)
				return;

			Player.current.offers.EndOffer(_offer.id, _offer.amountBuy, _offer.isAccepted);
		}

		/// <summary>
		/// A null platform id still leaves the button tappable; OnBuyCashTap then shows an alert
		/// instead of buying.
		/// </summary>
		public void ConfigureBuyCashButton(string platformProductId, string priceText)
		{
			_platformProductId = platformProductId;
			buyCashLabel.text = priceText;
			RefreshBuyCashButton();

			buyCashButton.ShouldReceiveInput = true;
			buyCashButton.Tap = OnBuyCashTap;
		}

		/// <summary>
		/// Checks run in order: the item type's own availability, then the platform's ability to
		/// pay, then whether a platform product was found.
		/// </summary>
		void OnBuyCashTap(PPButtonBase obj)
		{
			if (_offer != null && _offer.type != null && !_offer.type.isAvailableBuy)
			{
				_offer.type.OnUnavailableBuy(complexBundlePopup);
				return;
			}

			if (!IapManager.current.CanMakePayments)
			{
				AlertPopup.Create(Localization.GetMessage("BundleOfferPopup.PurchaseDisable"));
				return;
			}

			if (_platformProductId == null)
			{
				AlertPopup.Create(Localization.GetMessage("BundleOfferPopup.PurchaseDisableAtMoment"));
				return;
			}

			complexBundlePopup.BuySlot(_platformProductId, _offer);
		}

		public void ShowOrLabel(bool show)
		{
			orLabel.opacity = show ? 1.0f : 0.0f;
		}

		/// <summary>
		/// A type that spends its cost has the price deducted here before ApplyOffer; other types
		/// only check the balance. When funds are short, ShowNotEnough gets a callback that retries
		/// the spend or check before applying.
		/// </summary>
		public void OnApplyButton(PPButtonBase b)
		{
			if ((_offer == null) || (_offer.type == null))
				return;

			var cost = _offer.GetGameCost();

			if (!_offer.type.isAvailableBuy || cost == null)
			{
				_offer.type.OnUnavailableBuy(complexBundlePopup);
				return;
			}

			var text = cost.Value.value == 0 ?
				string.Format(Localization.GetMessage("ComplexBundleOfferPopupSlot.BuyFree"), _offer.type.title) :
				string.Format(Localization.GetMessage("ComplexBundleOfferPopupSlot.BuyFor"), _offer.type.title, cost.ToString());

			PromptPopup.Create(text, 1.0f, 1.0f).onResult = p =>
			{
				if (p.result == PromptPopupResult.Yes)
				{
					if (_offer.type.spendCost)
					{
						if (!Player.current.Spend(cost.Value, "Offer", _offer.type.id))
						{
							cost.Value.ShowNotEnough(_offer.type.id, () =>
							{
								if (Player.current.Spend(cost.Value, "Offer", _offer.type.id))
								{
									StartCoroutine(ApplyOffer(cost.Value));
								}
							});

							return;
						}
					}
					else
					{
						if (!Player.current.Check(cost.Value))
						{
							cost.Value.ShowNotEnough(_offer.type.id, () =>
							{
								if (Player.current.Check(cost.Value))
								{
									StartCoroutine(ApplyOffer(cost.Value));
								}
							});
							return;
						}
					}
					StartCoroutine(ApplyOffer(cost.Value));
				}
			};
		}

		/// <summary>
		/// Runs the offer's Apply coroutine step by step, passing each yielded value on, and logs
		/// only when it succeeds; a currency delta is logged, as a negative number, only when the
		/// cost was spent. Save, Refresh and the popup's end check run whatever the result.
		/// </summary>
		IEnumerator ApplyOffer(GameCost cost)
		{
			var result = new ValueRef<bool>();

			var routine = _offer.Apply(result);
			while (routine.MoveNext())
				yield return routine.Current;

			if (result.Value)
			{
				var prm = new JObject(5);
				prm["id"] = (JValue)id;
				prm["type"] = (JValue)_offer.type.Log();
				prm["number"] = (JValue)_offer.amountBuy;
				prm["isFree"] = (JValue)_isFree;
				prm["id"] = (JValue)id;
				if (_offer.type.spendCost)
					prm[(cost.currency == GameCurrency.Gold ? "gold" : "diamonds")] = (JValue)(-cost.value);

				Player.current.LogAction("offer.complexItem", prm);
			}

			Player.current.Save(false);

			Refresh();

			if (complexBundlePopup.CheckEndOffer() && complexBundlePopup)
				complexBundlePopup.Close();
		}

		/// <summary>
		/// Caps the server amount at maxAmount, so 7 bought with a maximum of 5 stores 5, and
		/// unblocks the slot.
		/// </summary>
		public void SetAmount(int amount)
		{
			_isBlocked = false;
			_offer.amountBuy = (int)System.Math.Min(amount, _offer.maxAmount);
			Refresh();
		}

		public void Block()
		{
			_isBlocked = true;
			Refresh();
		}

		void Refresh()
		{
			if ((_offer == null) || (_offer.type == null))
				return;

			// Shows the remaining count only in multiple offers when more than one is left: max 5
			// with 2 bought shows "x3", and one left shows nothing.
			amountLabel.text = ((_offer.maxAmount - _offer.amountBuy > 1) && complexBundlePopup.isMultiple) ? string.Format("x{0}", (_offer.maxAmount - _offer.amountBuy).ToString()) : string.Empty;

			if (isIapSupportRequired)
				RefreshBuyCashButton();
			else
				RefreshBuyButton();

			RefreshPercent();
		}

		/// <summary>
		/// Types that cannot be bought show their own text, and their button state follows
		/// enabledUnavailableButton. Otherwise the button works only when the slot is neither sold
		/// out nor blocked, and the sold-out text takes precedence over Unavailable.
		/// </summary>
		void RefreshBuyCashButton()
		{
			if ((_offer != null) && (_offer.type != null) && (!_offer.type.isAvailableBuy))
			{
				buyCashButton.IsEnabled = _offer.type.enabledUnavailableButton;
				buyCashLabel.opacity = 0.0f;
				buyCashSoldOutLabel.opacity = 1.0f;
				buyCashSoldOutLabel.text = _offer.type.unavailableText;
				percentLabel.gameObject.SetActive(_offer.type.enabledUnavailableButton);
				countLabel.gameObject.SetActive(_offer.type.enabledUnavailableButton);
			}
			else
			{
				var isSoldOut = _offer.amountBuy >= _offer.maxAmount;
				buyCashButton.IsEnabled = !isSoldOut && !_isBlocked;
				buyCashLabel.opacity = !isSoldOut && !_isBlocked ? 1.0f : 0.0f;
				buyCashSoldOutLabel.opacity = isSoldOut || _isBlocked ? 1.0f : 0.0f;
				buyCashSoldOutLabel.text = isSoldOut ?
					Localization.GetMessage("Shop2UnitRefillSlot.ContentUnlockedSoldOut2") :
					Localization.GetMessage("BundleOfferPopup.Unavailable");
			}
		}

		/// <summary>
		/// With no game cost, or a type that cannot be bought, the cost group is hidden, and the
		/// button is enabled only when a cost exists and the type allows it. A free item stays
		/// buyable but shows the free text in place of the cost.
		/// </summary>
		void RefreshBuyButton()
		{
			var gameCost = _offer.GetGameCost();
			if ((_offer == null) || (_offer.type == null) || !_offer.type.isAvailableBuy || !gameCost.HasValue)
			{
				buyButton.IsEnabled = gameCost.HasValue && (_offer != null) && _offer.type.enabledUnavailableButton;
				costOpacity.opacity = 0.0f;
				buySoldOutLabel.opacity = 1.0f;
				if (!gameCost.HasValue)
				{
					buySoldOutLabel.text = Localization.GetMessage("BundleOfferPopup.Unavailable");
				}
				else
				{
					buySoldOutLabel.text = (_offer != null && _offer.type != null) ? _offer.type.unavailableText : string.Empty;
				}
				percentLabel.gameObject.SetActive((cost != null) && (_offer != null) && (_offer.type != null) && _offer.type.enabledUnavailableButton);
				countLabel.gameObject.SetActive((cost != null) && (_offer != null) && (_offer.type != null) && _offer.type.enabledUnavailableButton);
			}
			else
			{
				cost.Set(gameCost.Value.value);
				
				var isSoldOut = _offer.amountBuy >= _offer.maxAmount;
				buyButton.IsEnabled = !isSoldOut;
				buySoldOutLabel.opacity = !isSoldOut && !_isFree ? 0.0f : 1.0f;
				buyIcon.opacity = !isSoldOut && !_isFree ? 1.0f : 0.0f;
				costOpacity.opacity = !isSoldOut && !_isFree ? 1.0f : 0.0f;

				buySoldOutLabel.text = isSoldOut ?
					Localization.GetMessage("Shop2UnitRefillSlot.ContentUnlockedSoldOut2") :
					(_isFree ? Localization.GetMessage("SpellsLibraryPopup.FreeScrollContentCost2") : string.Empty);

			}
		}

		/// <summary>
		/// Does nothing more when the type fills countLabel itself. Discount prices use priceValue
		/// directly; full prices are compared with the type's preferred cost in the same currency,
		/// so a price of 70 against 100 gives 100 - 70 = 30 and "-30%". With no positive discount,
		/// countLabel is hidden through its opacity.
		/// </summary>
		void RefreshPercent()
		{
			if (!_offer.type.SetCountText(countLabel))
			{
				var gameCost = _offer.GetGameCost();
				int discount;
				switch (_offer.typePrice)
				{
					case TypePriceItem.DiamondDiscountPrice:
					case TypePriceItem.GoldDiscountPrice:
						discount = _offer.priceValue;
						break;

					case TypePriceItem.DiamondPrice:
						var gCost = gameCost != null ? _offer.type.GetPreferredCost(GameCurrency.Diamonds) : null;
						discount = (gCost != null) && (gCost.Value.currency == GameCurrency.Diamonds) ?
							100 - Mathf.FloorToInt(100.0f * gameCost.Value.value / gCost.Value.value) :
							0;
						break;

					case TypePriceItem.GoldPrice:
						gCost = gameCost != null ? _offer.type.GetPreferredCost(GameCurrency.Gold) : null;
						discount = (gCost != null) && (gCost.Value.currency == GameCurrency.Gold) ?
							100 - Mathf.FloorToInt(100.0f * gameCost.Value.value / gCost.Value.value) :
							0;
						break;

					default:
						discount = 0;
						break;
				}

				if (discount > 0)
					percentLabel.text = string.Format("-{0}%", discount);
				else
					countLabel.opacityController.opacity = 0.0f;
			}
		}
	}
}
