/*
 * Shows an offer of one creature type, sized as a share of that creature's maximum, that the
 * player can buy for diamonds after a confirmation prompt or for money through the platform store.
 * Configure must run first: it stores the offer, derives amount and price, fills the texts and
 * turns on one of the two buy buttons. OnConfigure wires the close, help and diamond buttons and
 * the countdown. The showcase callbacks later fill in the store price, wire the cash button and
 * fade it in.
 */
namespace BravelandOnline
{
		using BravelandOnline.Core;
		using LitJson;
		using RalteNex;
		using System.Collections;
		using UnityEngine;

		public class CreatureOfferPopup : CreatureOfferAnimationPopup
		{
				public UnitInfoFullPopup _unitInfoFullPopupPrototype;

				/// <summary>
				/// Store support is reported as required only when the offer names a product.
				/// </summary>
				protected override bool isIapSupportRequired {
						get {
								return _offer != null && !string.IsNullOrEmpty (_offer.product);
						}
				}

				protected override CreatureMetadata creature {
						get { return _offer != null ? _offer.creature : null; }
				}

				public PPButtonBase closeButton;
				public PPButtonBase buyButton;
				public PPButtonBase buyCashButton;

				public PPSprite buyCashWaiter;
				public PPTextMesh buyCashLabel;

				public PPButtonBase helpButton;

				public PPTextMesh buyMessageLabel;
				public PPTextMesh buyCashMessageLabel;

				public PPTextMesh titleText;
				public PPTextMesh amountText;
				public PPTextMesh priceText;

				public PPTextMesh factionText;

				CreatureOffer _offer;
				SecurityInt _amount;
				SecurityInt _price;
				/// <summary>
				/// Stays null until OnShowcaseLoaded finds an available store product whose id
				/// matches the offer's product; OnBuyCashTap refuses to buy while it is null.
				/// </summary>
				string _platformProductId;

				protected override double? secondsLeft {
						get { return _offer != null ? _offer.secondsLeft : null; }
				}

				/// <summary>
				/// The offer is cast to CreatureOffer and then used without a null check. Amount is
				/// the floor of creaturesMax * percent with a minimum of 1, and price is costBase +
				/// amount * costPerUnit. Example: max 40, percent 0.25, costBase 10 and costPerUnit
				/// 3 give amount 10 and price 40.
				/// </summary>
				public override void Configure (CreatureOfferBase offer)
				{
						_offer = offer as CreatureOffer;
						var creaturesMax = offer.creature.GetMaxCreatures ();
						_amount = (SecurityInt)Mathf.Max (1, Mathf.FloorToInt (creaturesMax * _offer.percent));
						_price = (SecurityInt)(_offer.costBase + (int)_amount * _offer.costPerUnit);
						titleText.text = offer.creature.title;
						priceText.text = _price.ToString ();
						amountText.text = string.Format (Localization.GetMessage ("CreatureOfferPopup.Set"), 
								_amount, PPText.Decline ((int)_amount, Localization.GetMessage ("Common.Fighter"), Localization.GetMessage ("Common.FighterGenitive"), Localization.GetMessage ("Common.FighterGenitivePlural")), 
								creaturesMax.ToString ());
						factionText.text = Localization.GetMessage (string.Concat ("Factions.", offer.creature.faction, ".TitleNominative"));
						base.Configure (offer);
						// Only one buy button is activated: the diamond button when the offer has
						// no product, the cash button otherwise. Either one is disabled with a
						// message when the player already has an available unit of this creature.
						if (string.IsNullOrEmpty (_offer.product)) {
								buyButton.gameObject.SetActive (true);
								if (creature && Player.current.GetAvaliableUnit (creature.className) != null) {
										buyButton.IsEnabled = false;
										buyMessageLabel.text = Localization.GetMessage ("CreatureOfferPopup.ExistedSquad");
								}
						} else {
								buyCashButton.gameObject.SetActive (true);
								if (creature && Player.current.GetAvaliableUnit (creature.className) != null) {
										buyCashButton.IsEnabled = false;
										buyCashMessageLabel.text = Localization.GetMessage ("CreatureOfferPopup.ExistedSquad");
								}
						}
				}

				protected override void OnAppear ()
				{
						PlatformExtrasManager.current.LogOffer ("creature-" + _offer.creature.className, "show");
						base.OnAppear ();
				}

				/// <summary>
				/// When _yetiTail is set, it and the other three yeti objects are hidden before
				/// closing.
				/// </summary>
				void ClosePopup (PPButtonBase b)
				{
						if (_yetiTail)
						{
                                _yetiTail.gameObject.SetActive(false);
                                _yetiTail2.gameObject.SetActive(false);
								_yetiTrail.gameObject.SetActive(false);
								_yetiTrail2.gameObject.SetActive (false);
						}
						Close ();
				}

				#region Common

				/// <summary>
				/// The help popup shows the offered creature, and its close handler reactivates
				/// displayContainer. The countdown starts only for a positive secondsLeft: an ended
				/// offer shows the end message at once, and a null limit leaves the timer text
				/// alone. The cash button is wired later, in OnShowcaseLoaded.
				/// </summary>
				protected override void OnConfigure ()
				{
						base.OnConfigure ();
						closeButton.Tap = ClosePopup;
						helpButton.Tap = b => { 
								var c = (UnitInfoFullPopup)Popup.Spawn (_unitInfoFullPopupPrototype);
								c.creature = _offer.creature;
								c.gameObject.SetActive (true);
								c.onClose = but => {
										displayContainer.gameObject.SetActive (true);
								};
						};
						if (_offer.secondsLeft != null) {
								if (_offer.secondsLeft > 0)
										StartCoroutine (TimerCoroutine ());
								else
										timerText.text = Localization.GetMessage ("BundleOfferPopup.OfferEnd");
						}
						buyButton.Tap = OnBuyTap;
				}

				/// <summary>
				/// Same per-second countdown as the base version, but it reads _offer.secondsLeft
				/// directly.
				/// </summary>
				IEnumerator TimerCoroutine ()
				{
						int seconds = -1;
						while (true) {
								if (_offer.secondsLeft == null) {
										timerText.text = string.Empty;
										break;
								}
								if (_offer.secondsLeft <= 0) {
										timerText.text = Localization.GetMessage ("BundleOfferPopup.OfferEnd");
										break;
								}
								var newSeconds = (int)_offer.secondsLeft.Value;
								if (newSeconds != seconds) {
										seconds = newSeconds;
										timerText.text = string.Format (Localization.GetMessage ("CreatureOfferPopup.OfferEndAt"), Utilities.MakeTime (seconds));
								}
								yield return null;
						}
				}

				#endregion

				#region Cash

				/// <summary>
				/// Shows the diamond price, with the noun declined for that number, in a
				/// confirmation prompt; OnBuyResult completes the purchase.
				/// </summary>
				void OnBuyTap (PPButtonBase obj)
				{
						if (_isDone)
								return;
						PromptPopup.Create (string.Format (Localization.GetMessage ("CreatureOfferPopup.BuyUnit"), _price, PPText.Decline ((int)_price, Localization.GetMessage ("Common.Diamond"), Localization.GetMessage ("Common.DiamondGenitive"), Localization.GetMessage ("Common.DiamondGenitivePlural"))), 1f, 1f).onResult = OnBuyResult;
				}

				/// <summary>
				/// Checks in order that the device can pay, that the showcase loaded and is
				/// allowed, and that a product id was matched, showing a different alert for each
				/// failure before calling Buy.
				/// </summary>
				void OnBuyCashTap (PPButtonBase obj)
				{
						if (_isDone)
								return;
						if (!GlobalSingleton<IapManager>.current.CanMakePayments) {
								AlertPopup.Create (Localization.GetMessage ("BundleOfferPopup.PurchaseDisable"));
								return;
						}
						if (_showcase == null || !_showcase.IsSuccessful || !_showcase.IsAllowed) {
								AlertPopup.Create (Localization.GetMessage ("BundleOfferPopup.PurchaseDisable1"));
								return;
						}
						if (_platformProductId == null) {
								AlertPopup.Create (Localization.GetMessage ("BundleOfferPopup.PurchaseDisableAtMoment"));
								return;
						}
						Buy (_platformProductId, _offer);
				}

				/// <summary>
				/// _isDone is checked again after the prompt answers. If the diamonds cannot be
				/// spent, the shop's not-enough popup opens and nothing else changes. Otherwise the
				/// faction and units are granted, the purchase is logged, the offer is ended, and
				/// the player is saved before closing.
				/// </summary>
				void OnBuyResult (PromptPopup obj)
				{
						if (obj.result != PromptPopupResult.Yes)
								return;
						if (_isDone)
								return;
						if (!Player.current.SpendDiamonds ((int)_price, "Offer", "Common")) {
								DiamondShopPopup.ShowNotEnough ();
								return;
						}
						Player.current.AddFaction (_offer.creature.faction, false);
						Player.current.AddUnits (_offer.creature, (int)_amount, false);
						// For amount 10 and price 40 the record holds the offer id, unit id with
						// count 10, and diamonds -40.
						var data = new JObject (3);
						data.Add ("id", (JValue)_offer.id);
						var unit = new JObject (2);
						unit.Add ("id", (JValue)_offer.creature.className);
						unit.Add ("count", (JValue)(int)_amount);
						data.Add ("unit", (JValue)unit);
						data.Add ("diamonds", (JValue)(-(int)_price));
						Player.current.LogAction ("offer.creature", data);
						_offer.OnBuy ();
						GlobalSingleton<Player>.current.offers.EndOffer (_offer.id, _offer.amountBuy, true);
						Player.current.Save (false);
						PlatformExtrasManager.current.LogOffer ("creature-" + _offer.creature.className, "buy");
						Close ();
				}

				/// <summary>
				/// Takes the first available showcase product whose id equals the offer's product,
				/// shows its store price and keeps its platform id. Without a match the label reads
				/// unavailable in dark gray. The button still accepts input, so a tap can show the
				/// matching alert.
				/// </summary>
				protected override IEnumerator OnShowcaseLoaded (IapShowcase showcase)
				{
						if (showcase != null && showcase.IsSuccessful) {
								foreach (var showcaseProduct in showcase.Products)
										if (showcaseProduct.IsAvailable && showcaseProduct.Id == _offer.product) {
												buyCashLabel.text = string.Format (Localization.GetMessage ("BundleOfferPopup.BuyFor"), showcaseProduct.Product.PriceText);
												_platformProductId = showcaseProduct.Product.Id;
												break;
										}
						}
						if (_platformProductId == null) {
								buyCashLabel.text = Localization.GetMessage ("BundleOfferPopup.Unavailable");
								buyCashLabel.color = CommonUI.current.uiDarkGrayColor;
						}
						buyCashButton.ShouldReceiveInput = true;
						buyCashButton.Tap = OnBuyCashTap;
						if (creature && Player.current.GetAvaliableUnit (creature.className) != null) {
								buyCashButton.IsEnabled = false;
								buyCashMessageLabel.text = Localization.GetMessage ("CreatureOfferPopup.ExistedSquad");
						}
						return null;
				}

				/// <summary>
				/// Cross-fades over 0.5 s from the waiting indicator to the price label, then
				/// destroys the indicator object.
				/// </summary>
				protected override IEnumerator OnShowcaseAppear (IapShowcase showcase)
				{
						for (var time = 0f; time < 0.5f; time += Time.deltaTime) {
								var opacity = time / 0.5f;
								buyCashLabel.opacity = opacity;
								buyCashWaiter.opacity = 1f - opacity;
								yield return null;
						}
						buyCashLabel.opacity = 1f;
						Destroy (buyCashWaiter.gameObject);
				}

				#endregion

		}
}
