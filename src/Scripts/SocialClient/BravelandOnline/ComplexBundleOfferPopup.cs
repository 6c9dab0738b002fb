/*
 * Shows a bundle offer as a paged row of item slots, one ComplexBundleOfferPopupSlot for each item
 * of the offer that is also among the player's active offers. Configure must store the offer
 * before the popup is configured. OnConfigure then builds the slots, lays out the first page,
 * wires the paging and close buttons, starts the countdown and requests the remaining amounts of
 * cash-priced slots from the server. The showcase result fills in each cash slot's price, and cash
 * purchases go through BuySlot to the base Buy. After each amount refresh or purchase,
 * CheckEndOffer decides whether the whole offer is over, ends it and lets the caller close the
 * popup.
 */
using System.Collections;
using System.Collections.Generic;
using BravelandOnline.Core;
using LitJson;
using RalteNex;
using UnityEngine;

namespace BravelandOnline
{
	public class ComplexBundleOfferPopup : IapOfferPopup
	{
		const int CountSlotsOnePageMin = 3;
		const int CountSlotsOnePageMax = 4;

		public PPButtonBase closeButton;
		public PPSpriteButton left;
		public PPSpriteButton right;
		public PPTextMesh display;
		public PPTextMesh timerText;
		public PPTextMesh description;
		public Transform slotContainer;
		public float slotSpacingMin;
		public float slotSpacingMax;
		public ComplexBundleOfferPopupSlot slotPrototype;

		/// <summary>
		/// Multiple offers, or no offer yet, show four slots per page; single-choice offers show
		/// three.
		/// </summary>
		int countSlotsOnePage
		{
			get
			{
				if (_offer == null || _offer.isMultiple)
					return CountSlotsOnePageMax;

				return CountSlotsOnePageMin;
			}
		}

		/// <summary>
		/// Spacing pairs inversely with page size: the four-slot multiple layout uses
		/// slotSpacingMin, the three-slot single-choice layout uses slotSpacingMax.
		/// </summary>
		float slotSpacing
		{
			get
			{
				if (_offer == null || _offer.isMultiple)
					return slotSpacingMin;

				return slotSpacingMax;
			}
		}

		/// <summary>
		/// Index of the first visible slot; the arrows move it by one slot, not by a whole page.
		/// </summary>
		int _startIndex;
		ComplexBundleOffer _offer;
		ComplexBundleOfferPopupSlot[] _slots;
		/// <summary>
		/// False from OnPreConfigure until OnConfigureRequest finishes its server request, so
		/// CheckLoading keeps reporting loading meanwhile.
		/// </summary>
		bool _isLoaded;

		public bool isMultiple
		{
			get
			{
				return _offer != null ? _offer.isMultiple : false;
			}
		}

		public void Configure(ComplexBundleOffer offer)
		{
			_offer = offer;
		}

		/// <summary>
		/// Called by a slot's cash button: when the showcase never loaded, failed or disallows
		/// purchases an alert is shown, otherwise the platform product id goes to the base Buy.
		/// </summary>
		public void BuySlot(string platformProductId, Offer offer)
		{
			// проверка того, что IAP точно живой
			if (_showcase == null || !_showcase.IsSuccessful || !_showcase.IsAllowed)
			{
				AlertPopup.Create(Localization.GetMessage("BundleOfferPopup.PurchaseDisable1"));
			}
			else
				Buy(platformProductId, offer);
		}

		/// <summary>
		/// A multiple offer ends only when every slot is sold out; a single-choice offer ends as
		/// soon as any slot has been bought. An empty slot array always ends the offer. On end, the
		/// offer's OnBuy runs before EndOffer records it, and both callers close the popup when
		/// this returns true.
		/// </summary>
		public bool CheckEndOffer()
		{
			var endOffer = false;

			if (_offer.isMultiple)
			{
				endOffer = true;

				for (var i = 0; i < _slots.Length; i++)
				{
					if (!_slots[i].soldOut)
					{
						endOffer = false;
						break;
					}
				}
			}
			else
			{
				endOffer = false;
				for (var i = 0; i < _slots.Length; i++)
				{
					if (_slots[i].bought)
					{
						endOffer = true;
						break;
					}
				}
			}

			// если ничего сдесь нет, то и нечего делать
			if (_slots == null || _slots.Length == 0)
				endOffer = true;

			if (endOffer)
			{
				_offer.OnBuy();
				EndOffer();
			}

			return endOffer;
		}

		/// <summary>
		/// Records the parent offer as ended with its purchase count and saves the player, then
		/// lets each slot end its own item offer.
		/// </summary>
		void EndOffer()
		{
			Player.current.offers.EndOffer(_offer.id, _offer.amountBuy, true);
			Player.current.Save(false);

			if (_slots == null || _slots.Length == 0)
				return;

			for (var i = 0; i < _slots.Length; i++)
			{
				_slots[i].EndOffer();
			}
		}

		/// <summary>
		/// IAP support is needed only when at least one slot sells for a platform product; an unset
		/// offer or an empty slot array needs none.
		/// </summary>
		protected override bool isIapSupportRequired
		{
			get
			{
				if ((_offer == null) || (_slots == null) || (_slots.Length == 0))
					return false;

				for (var i = 0; i < _slots.Length; i++)
				{
					if (_slots[i].isIapSupportRequired)
						return true;
				}

				return false;
			}
		}

		protected override void OnPreConfigure()
		{
			base.OnPreConfigure();

			_isLoaded = false;
		}

		protected override bool CheckLoading()
		{
			return !_isLoaded || _configureCoroutine != null;
		}

		/// <summary>
		/// BuildSlots must run before RebuildSlots, SetEnabledButtonSwitch and the arrow visibility
		/// checks, because all of them read _slots. The arrows are shown only when the slots do not
		/// fit on one page.
		/// </summary>
		protected override void OnConfigure()
		{
			closeButton.Tap = CloseHandler;

			ConfigureDisplay();

			BuildSlots();

			RebuildSlots();

			SetEnabledButtonSwitch();

			left.gameObject.SetActive(_slots.Length > countSlotsOnePage);
			right.gameObject.SetActive(_slots.Length > countSlotsOnePage);

			// Single-choice offers with more than one slot get an explanatory line; multiple
			// offers and single-slot offers get none.
			description.text = _offer.isMultiple ?
				string.Empty :
				((_slots != null) && (_slots.Length > 1) ?
					Localization.GetMessage("ComplexBundleOfferPopup.Information2") :
					string.Empty);
			description.color = _offer.isMultiple ? CommonUI.current.positiveColor : CommonUI.current.legendaryColor;

			left.Tap = b =>
			{
				if (_startIndex <= 0)
					return;

				_startIndex--;
				RebuildSlots();
				SetEnabledButtonSwitch();
			};

			right.Tap = b =>
			{
				// Stops once the last slot is visible: with 6 slots and 4 per page, _startIndex
				// can reach 2 at most.
				if (_startIndex + countSlotsOnePage >= _slots.Length)
					return;

				_startIndex++;
				RebuildSlots();
				SetEnabledButtonSwitch();
			};

			// Просто настоящий костыль для того, что нельзя вызвать событие на смене состояния objectActive
			if (_offer.secondsLeft.HasValue)
			{
				// An expired offer shows the end text at once; an offer with no deadline leaves
				// the timer text as it is.
				if (_offer.secondsLeft.Value > 0)
					StartCoroutine(TimerCoroutine());
				else
				{
					timerText.text = Localization.GetMessage("BundleOfferPopup.OfferEnd");
				}
			}

			// Started before base.OnConfigure; OnConfigureRequest waits while the base
			// _configureCoroutine is still set.
			StartCoroutine(OnConfigureRequest());

			base.OnConfigure();
		}

		/// <summary>
		/// Starts from the default title. For faction displays listed in
		/// ComplexBundleOffer.DisplayFaction, the text after the first underscore is capitalised
		/// and used as the faction key, so "prefix_name" becomes "Name". A faction display without
		/// an underscore returns early and keeps the default title; the holiday display replaces
		/// any earlier text.
		/// </summary>
		void ConfigureDisplay()
		{
			display.text = Localization.GetMessage("BundleOfferPopup.Display2");

			// Доп. оффер фракции
			if (System.Array.IndexOf(ComplexBundleOffer.DisplayFaction, _offer.display) >= 0)
			{
				var index = _offer.display.IndexOf("_");
				if (index < 0)
					return;

				var localizationKey = _offer.display.Substring(index + 1, _offer.display.Length - index - 1);
				localizationKey = char.ToUpper(localizationKey[0]) + localizationKey.Substring(1, localizationKey.Length - 1);

				display.text = string.Format(Localization.GetMessage("ComplexBundleOfferPopup.FeatureWeek"),
					Localization.GetMessage("Factions." + localizationKey + ".TitleGenitive"));
			}

			if (_offer.display == "holiday")
			{
				display.text = Localization.GetMessage("BundleOfferPopup.Congratulation");
			}
		}

		/// <summary>
		/// Makes two passes over itemsId, first counting matches and then filling the array, so
		/// _slots is sized exactly. Items missing from the active offers get no slot, and slot
		/// order follows itemsId. Every slot is created at the origin and is placed later by
		/// RebuildSlots.
		/// </summary>
		void BuildSlots()
		{
			_startIndex = 0;

			var offers = Player.current.offers.activeOffers;
			var count = 0;

			// Количество записей в OfferManager может больше, чем может открываться в окне, поэтому производим фильтрацию
			for (var i = 0; i < _offer.itemsId.Length; i++)
			{
				for (var j = 0; j < offers.Count; j++)
				{
					if (offers[j].id == _offer.itemsId[i])
					{
						count++;
						break;
					}
				}
			}

			_slots = new ComplexBundleOfferPopupSlot[count];

			var position = Vector3.zero;
			count = 0;
			for (var i = 0; i < _offer.itemsId.Length; i++)
			{
				for (var j = 0; j < offers.Count; j++)
				{
					if (offers[j].id == _offer.itemsId[i])
					{
						var slot = Object.Instantiate(slotPrototype) as ComplexBundleOfferPopupSlot;
						slot.transform.AttachTo(slotContainer, position);

						slot.complexBundlePopup = this;
						slot.Configure(offers[j] as ComplexItemOffer);
						slot.opacityController.opacityController = opacityController;

						_slots[count] = slot;
						count++;
						break;
					}
				}
			}
		}

		/// <summary>
		/// Hides every slot, then centres the visible page around x = 0. With 3 visible slots at
		/// spacing s they sit at -s, 0 and s; with only 2 slots they sit at -0.5s and 0.5s.
		/// Single-choice offers show the "or" label on every visible slot except the last.
		/// </summary>
		void RebuildSlots()
		{
			for (var i = 0; i < _slots.Length; i++)
			{
				_slots[i].opacityController.opacity = 0;
			}

			var slotPosition = Vector3.zero;
			slotPosition.x = -0.5f * (Mathf.Min(countSlotsOnePage, _slots.Length) - 1) * slotSpacing;

			var maxIndex = Mathf.Min(_startIndex + countSlotsOnePage, _slots.Length);
			for (var i = _startIndex; i < maxIndex; i++)
			{
				// ShowOrLabel
				_slots[i].ShowOrLabel((_offer != null) && !_offer.isMultiple && (i < maxIndex - 1));

				_slots[i].transform.localPosition = slotPosition;
				slotPosition.x += slotSpacing;

				_slots[i].opacityController.opacity = 1;
			}
		}

		void SetEnabledButtonSwitch()
		{
			left.IsEnabled = _startIndex > 0;
			right.IsEnabled = _startIndex + countSlotsOnePage < _slots.Length;
		}

		/// <summary>
		/// Rewrites the text only when the whole-second value changes. The loop stops, after
		/// clearing the text or showing the end message, once the deadline disappears or runs out.
		/// </summary>
		IEnumerator TimerCoroutine()
		{
			int seconds = -1;

			while (true)
			{
				if (!_offer.secondsLeft.HasValue)
				{
					timerText.text = string.Empty;
					break;
				}
				else if (_offer.secondsLeft.HasValue && _offer.secondsLeft <= 0)
				{
					timerText.text = Localization.GetMessage("BundleOfferPopup.OfferEnd");
					break;
				}

				var newSeconds = (int)_offer.secondsLeft.Value;
				if (newSeconds != seconds)
				{
					seconds = newSeconds;
					timerText.text = string.Format(Localization.GetMessage("BundleOfferPopup.Remained"), Utilities.MakeTime(seconds));
				}

				yield return null;
			}
		}

		/// <summary>
		/// Each cash slot looks up an available showcase product with the same id and receives its
		/// platform id and price. A slot with no match, or every slot when the showcase failed,
		/// gets a null id and the Unavailable text, which makes OnBuyCashTap alert instead of
		/// buying. Returns null, so nothing is awaited.
		/// </summary>
		protected override IEnumerator OnShowcaseLoaded(IapShowcase showcase)
		{
			if (showcase != null && showcase.IsSuccessful)
			{
				var availableProducts = showcase.Products;
				for (var i = 0; i < _slots.Length; i++)
				{
					if (!_slots[i].isIapSupportRequired)
						continue;

					var productId = _slots[i].product;
					var found = false;

					for (var j = 0; j < availableProducts.Length; j++)
					{
						if ((availableProducts[j].IsAvailable) && (availableProducts[j].Id == productId))
						{
							found = true;
							_slots[i].ConfigureBuyCashButton(availableProducts[j].Product.Id, availableProducts[j].Product.PriceText);
							break;
						}
					}

					if (!found)
					{
						_slots[i].ConfigureBuyCashButton(null, Localization.GetMessage("BundleOfferPopup.Unavailable"));
					}
				}
			}
			else
			{
				for (var i = 0; i < _slots.Length; i++)
				{
					_slots[i].ConfigureBuyCashButton(null, Localization.GetMessage("BundleOfferPopup.Unavailable"));
				}
			}

			return null;
		}

		protected override IEnumerator OnShowcaseAppear(IapShowcase showcase)
		{
			return null;
		}

		/// <summary>
		/// After a purchase, only the bought offer's id is sent back to the server to refresh its
		/// amount.
		/// </summary>
		protected override IEnumerator AfterPurchase(Offer offer)
		{
			if (offer == null)
				yield break;

			var ids = new List<int>(1);
			ids.Add(offer.id);

			yield return Request(ids);
		}

		/// <summary>
		/// Reuses an open loading popup or creates one. An empty id list skips the server call and
		/// goes straight to closing the loading popup and checking the offer end.
		/// </summary>
		IEnumerator Request(List<int> ids)
		{
			if (_loading)
				_loading.message = Localization.GetMessage("HeroProfilePopup.Getting");
			else
				_loading = LoadingPopup.Create(Localization.GetMessage("HeroProfilePopup.Getting"), 0.5f, 1.0f);

			if (ids.Count > 0)
			{
				using (var r = Remote.current.GetComplexItems(ids))
				{
					while (r.status == RemoteRequestStatus.Working)
						yield return null;

					// The error code chooses the alert text. Cash slots are blocked, and both
					// blocked and sold-out slots are counted. When that count covers every slot,
					// the popup closes once the loading popup and the alert are gone.
					if (r.status == RemoteRequestStatus.Error)
					{
						AlertPopup pop;

						if (r.error.code == "invalid_input")
						{
							pop = AlertPopup.Create(transform.position.z - 1, Localization.GetMessage("ComplexBundleOfferPopup.WrongOfferData"));
						}
						else if (r.error.code == "not_found")
						{
							pop = AlertPopup.Create(transform.position.z - 1, Localization.GetMessage("ComplexBundleOfferPopup.OfferNotFound"));
						}
						else
						{
							pop = AlertPopup.Create(transform.position.z - 1, Localization.GetMessage("ComplexBundleOfferPopup.CheckNetConnection"));
						}

						var countBlocked = 0;
						for (var i = 0; i < _slots.Length; i++)
						{
							if (!string.IsNullOrEmpty(_slots[i].product))
							{
								_slots[i].Block();
								countBlocked++;
							}
							else if (_slots[i].soldOut)
							{
								countBlocked++;
							}
						}
						_loading.Close();

						while ((_loading != null) || (pop != null))
						{
							yield return null;
						}

						if (countBlocked >= _slots.Length)
						{
							Close();
							yield break;
						}
					}
					else
					{
						var result = r.result;
						if (result != null)
						{
							for (var i = 0; i < _slots.Length; i++)
							{
								var amount = 0;
								// Only cash slots whose id was requested are updated. The result
								// is keyed by the id as a string, with -1 as the default, so a
								// missing entry blocks the slot, while any other value goes to
								// SetAmount, which caps it at maxAmount.
								if (!string.IsNullOrEmpty(_slots[i].product) && (_slots[i].id > 0) && ids.Contains(_slots[i].id))
								{
									amount = (int)result.Int(_slots[i].id.ToString(), -1);
									if (amount >= 0)
									{
										_slots[i].SetAmount(amount);
									}
									else
									{
										_slots[i].Block();
									}
								}
							}
						}
					}
				}
			}

			_loading.Close();

			while (_loading != null)
			{
				yield return null;
			}

			if (CheckEndOffer())
			{
				Close();
				yield break;
			}
		}

		/// <summary>
		/// Collects the ids of cash-priced slots with a positive id and waits for Request;
		/// _isLoaded becomes true only after the request and the end check have finished.
		/// </summary>
		IEnumerator OnConfigureRequest()
		{
			_isLoaded = false;

			while (_configureCoroutine != null)
			{
				yield return null;
			}

			var ids = new List<int>();
			var activeOffers = Player.current.offers.activeOffers;

			for (var i = 0; i < _slots.Length; i++)
			{
				if (!string.IsNullOrEmpty(_slots[i].product) && (_slots[i].id > 0))
				{
					ids.Add(_slots[i].id);
				}
			}

			yield return Request(ids);

			_isLoaded = true;
		}
	}
}
