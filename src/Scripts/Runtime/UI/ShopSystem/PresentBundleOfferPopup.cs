/*
 * Popup for a present bundle offer. Configure stores the offer, and OnConfigure starts a coroutine
 * that refreshes it from the server behind a loading popup. A failed refresh shows an alert and
 * closes the popup once the alert is dismissed. An offline failure skips the refresh and goes on
 * with the stored data. FinishConfiguration then fills the texts, builds the item slots, widens
 * the background to fit them and starts the countdown. CheckLoading reports loading until either
 * path has set _isLoaded.
 */
using System;
using System.Collections;
using BravelandOnline.Core;
using RalteNex;
using UnityEngine;
using Object = UnityEngine.Object;

namespace BravelandOnline
{
	public class PresentBundleOfferPopup : Popup
	{
		public PPButtonBase closeButton;

		public PPTextMesh timerText;

		public Transform slotContainer;

		public float slotSpacing;

		public float slotBorders;

		public PresentBundleOfferPopupSlot slotPrototype;

		public PPTextMesh diamondsText;

		public PPTextMesh timesText;

		private PresentBundleOffer _offer;

		private bool _isLoaded;

		public void Configure (PresentBundleOffer offer)
		{
			_offer = offer;
		}

		protected override void OnConfigure ()
		{
			base.OnConfigure ();
			StartCoroutine (ConfigureCoroutine ());
		}

		private IEnumerator ConfigureCoroutine ()
		{
			LoadingPopup loader = LoadingPopup.Create (Localization.GetMessage ("HeroProfilePopup.Getting"), 0.5f);
			using (RemoteRequestSecure request = Remote.current.RefreshOffer (_offer.id)) {
				while (request.status == RemoteRequestStatus.Working) {
					yield return null;
				}
				// An error that CheckOffline accepts is not treated as a failure: the refresh is
				// skipped and the stored offer data is shown.
				if (request.status != RemoteRequestStatus.Success && (request.error == null || !request.error.CheckOffline ())) {
					Popup popup = null;
					if (request.error != null) {
						if (request.error.code == "offer_ended") {
							popup = AlertPopup.Create (transform.position.z - 1f, Localization.GetMessage ("PresentBundleOfferPopup.AlreadyFinish"));
						} else if (request.error.code == "not_available") {
							popup = AlertPopup.Create (transform.position.z - 1f, Localization.GetMessage ("ComplexBundleOfferPopup.OfferNotFound"));
						}
					}
					// Error codes other than the two known ones, or no error object at all, fall
					// back to a generic error alert.
					if (!(bool)popup) {
						popup = AlertPopup.Create (transform.position.z - 1f, Localization.GetMessage ("RegisterEmailPopup.UnknownError"));
					}
					loader.Close ();
					// Closing waits until both the loader and the alert are gone.
					while ((bool)loader || (bool)popup) {
						yield return null;
					}
					// Set before Close so CheckLoading no longer reports loading.
					_isLoaded = true;
					Close ();
					yield break;
				}
				if (request.status == RemoteRequestStatus.Success) {
					_offer.Refresh (request.result);
					Player.current.Save (false);
				}
			}
			FinishConfiguration ();
			loader.Close ();
			_isLoaded = true;
		}

		private void FinishConfiguration ()
		{
			closeButton.Tap = CloseHandler;
			// The remaining count is shown only above one; for maxAmount 5 and amount 2 the text
			// is "x3".
			int times = _offer.maxAmount - _offer.amount;
			if (times > 1) {
				timesText.text = "x" + times;
			} else {
				timesText.opacity = 0f;
			}
			diamondsText.text = PPText.WrapRich (string.Format (Localization.GetMessage ("PresentBundleOfferPopup.BuyGetGift"), _offer.minDiamonds), 35);
			var list = BundleOfferPopup.CreateSlots (_offer.id, _offer.items, slotPrototype, slotContainer, slotSpacing, opacityController);
			float itemsLeft = 0f;
			float itemsRight = 0f;
			if (list.Count > 0) {
				PresentBundleOfferPopupSlot slot = list [0];
				itemsLeft = slot.GetComponent<PPSprite> ().GetSpriteArea ().xMin + slot.transform.localPosition.x;
				slot = list [list.Count - 1];
				itemsRight = slot.GetComponent<PPSprite> ().GetSpriteArea ().xMax + slot.transform.localPosition.x;
				for (int i = 0; i < list.Count; i++) {
					// Every slot's buy button closes this popup and opens the diamond shop instead
					// of buying directly.
					list [i].buyButton.Tap = delegate {
						Close ();
						DiamondShopPopup.SpawnDiamondShop ();
					};
				}
			}
			PPSprite background = GetComponent<PPSprite> ();
			Rect spriteArea = background.GetSpriteArea ();
			// The width runs from the first slot's left sprite edge to the last slot's right edge
			// plus the borders. If 600 is needed and the background is 400 wide, its x scale is
			// multiplied by 1.5.
			float requiredWidth = itemsRight - itemsLeft + slotBorders;
			if (requiredWidth > spriteArea.width) {
				Vector2 scale = background.scale;
				float scaleFactor = requiredWidth / spriteArea.width;
				scale.x *= scaleFactor;
				Transform closeTransform = closeButton.transform;
				Vector3 closePosition = closeTransform.position;
				// Edge offsets are measured before rescaling so the close button and the count
				// text keep their distance from the widened edges. Both then move inward by
				// floor(scaleFactor * 3), which is 4 for 1.5.
				float closeOffset = base.transform.position.x + spriteArea.xMax - closePosition.x;
				Transform timesTransform = timesText.transform;
				Vector3 timesPosition = timesTransform.position;
				float timesOffset = base.transform.position.x + spriteArea.xMin - timesPosition.x;
				background.scale = scale;
				spriteArea = background.GetSpriteArea ();
				closePosition.x = Mathf.Floor (base.transform.position.x + spriteArea.xMax - closeOffset) - Mathf.Floor (scaleFactor * 3f);
				closeTransform.position = closePosition;
				timesPosition.x = Mathf.Floor (base.transform.position.x + spriteArea.xMin - timesOffset) + Mathf.Floor (scaleFactor * 3f);
				timesTransform.position = timesPosition;
			}
			// An offer whose time is already over closes the popup; an offer without a limit
			// starts no timer.
			if (_offer.secondsLeft.HasValue) {
				if (_offer.secondsLeft.Value > 0.0) {
					StartCoroutine (TimerCoroutine ());
				} else {
					Close ();
				}
			}
		}

		protected override bool CheckLoading ()
		{
			return !_isLoaded;
		}

		private IEnumerator TimerCoroutine ()
		{
			int seconds = -1;
			while (true) {
				if (!_offer.secondsLeft.HasValue) {
					timerText.text = string.Empty;
					break;
				}
				// Closes with an alert as soon as the offer stops being active or its time reaches
				// zero.
				if (Player.current.offers.CheckOffer (_offer.id) != OfferStatus.Active || IsTimeOver ()) {
					Close ();
					AlertPopup.Create (Localization.GetMessage ("BundleOfferPopup.OfferEnd"));
					break;
				}
				int newSeconds = (int)_offer.secondsLeft.Value;
				if (newSeconds != seconds) {
					seconds = newSeconds;
					timerText.text = string.Format (Localization.GetMessage ("BundleOfferPopup.Remained"), Utilities.MakeTime (seconds));
				}
				yield return null;
			}
		}

		private bool IsTimeOver ()
		{
			double? secondsLeft = _offer.secondsLeft;
			return secondsLeft.HasValue && secondsLeft.GetValueOrDefault () <= 0.0;
		}
	}
}
