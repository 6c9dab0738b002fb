/*
 * Shows a popup for a single diamonds offer and lets the player buy it through the store.
 * Configure must run first, because OnConfigure reads the stored offer to start its countdown.
 * When the base class has loaded the store showcase, OnShowcaseLoaded looks up the store price and
 * the platform product id for the offer. Only then is the buy button wired. Its tap handler checks
 * store, showcase and product availability in turn before handing the purchase to Buy.
 */
using System;
using System.Collections;
using System.Globalization;
using BravelandOnline.Core;
using JetBrains.Annotations;
using RalteNex;
using UnityEngine;

namespace BravelandOnline
{
	public class DiamondsOfferPopup : IapOfferPopup
	{
		public PPButtonBase closeButton;

		public PPButtonBase buyButton;

		public PPTextMesh titleText;

		public PPTextMesh priceText;

		public PPTextMesh amountText;

		public PPTextMesh timerText;

		private DiamondsOffer _offer;

		private string _platformProductId;

		/// <summary>
		/// Fills the amount and title from the offer and keeps it for OnConfigure, the timer and
		/// the purchase; display modes other than Times and Percent leave the title unchanged.
		/// </summary>
		public void Configure ([NotNull] DiamondsOffer offer)
		{
			this._offer = offer;
			this.amountText.text = offer.amount.ToString ();
			switch (offer.display) {
			case DiamondsOfferDisplay.Times:
				// The display value is printed with at most two decimals in invariant culture (2.5
				// gives "2.5", 3.0 gives "3"), followed by the word form PPText.Decline picks for
				// that number.
				this.titleText.text = string.Format (Localization.GetMessage ("BundleOfferPopup.Advantage"), offer.displayValue.ToString ("0.##", CultureInfo.InvariantCulture), PPText.Decline (offer.displayValue, Localization.GetMessage ("Common.Once"), Localization.GetMessage ("Common.Once2"), Localization.GetMessage ("Common.OnceMany")));
				break;
			case DiamondsOfferDisplay.Percent:
				this.titleText.text = string.Format (Localization.GetMessage ("BundleOfferPopup.Discount"), offer.displayValue.ToString ("0.##", CultureInfo.InvariantCulture));
				break;
			}
		}

		protected override void OnConfigure ()
		{
			base.OnConfigure ();
			this.closeButton.Tap = new Action<PPButtonBase> (this.CloseHandler);
			// With no time limit the timer text is left as it is; a limit already at zero or below
			// shows the sale-end message at once instead of counting.
			if (this._offer.secondsLeft.HasValue) {
				if (this._offer.secondsLeft.Value > 0.0) {
					base.StartCoroutine (this.TimerCoroutine ());
				} else {
					this.timerText.text = Localization.GetMessage ("DiamondsOfferPopup.SaleEnd");
				}
			}
		}

		private IEnumerator TimerCoroutine ()
		{
			// Starting at -1 makes the first pass always write the text.
			int seconds = -1;
			while (true) {
				if (!this._offer.secondsLeft.HasValue) {
					this.timerText.text = string.Empty;
					break;
				}
				double? secondsLeft = this._offer.secondsLeft;
				if (secondsLeft.GetValueOrDefault () <= 0.0 & secondsLeft.HasValue) {
					this.timerText.text = Localization.GetMessage ("DiamondsOfferPopup.SaleEnd");
					break;
				}
				// Seconds are truncated, so 12.7 shows as 12, and the text is only reformatted
				// when the whole-second value changes.
				int newSeconds = (int)this._offer.secondsLeft.Value;
				if (newSeconds != seconds) {
					seconds = newSeconds;
					this.timerText.text = string.Format (Localization.GetMessage ("BundleOfferPopup.Remained"), Utilities.MakeTime (seconds));
				}
				yield return null;
			}
		}

		protected override IEnumerator OnShowcaseLoaded (IapShowcase showcase)
		{
			if (showcase != null && showcase.IsSuccessful) {
				IapShowcaseProduct[] products = showcase.Products;
				for (int i = 0; i < products.Length; i++) {
					// Takes the first available showcase product whose id matches the offer's
					// product, and records the store-side id that Buy needs.
					if (products [i].IsAvailable && products [i].Id == this._offer.product) {
						this.priceText.text = products [i].Product.PriceText;
						this._platformProductId = products [i].Product.Id;
						break;
					}
				}
			}
			// With no match the price shows as unavailable, but the button is still enabled;
			// OnBuyTap then reports the problem when tapped.
			if (this._platformProductId == null) {
				this.priceText.text = Localization.GetMessage ("DiamondsOfferPopup.NA");
				this.priceText.color = CommonUI.current.uiDarkGrayColor;
			}
			this.buyButton.ShouldReceiveInput = true;
			this.buyButton.Tap = new Action<PPButtonBase> (this.OnBuyTap);
			// Returning null tells ConfigureCoroutine there is nothing to wait for.
			return null;
		}

		private void OnBuyTap (PPButtonBase obj)
		{
			// Checks run from the most general to the most specific, so the player sees the first
			// reason that blocks the purchase.
			if (!IapManager.current.CanMakePayments) {
				AlertPopup.Create (Localization.GetMessage ("BundleOfferPopup.PurchaseDisable"));
				return;
			}
			if (this._showcase == null || !this._showcase.IsSuccessful || !this._showcase.IsAllowed) {
				AlertPopup.Create (Localization.GetMessage ("BundleOfferPopup.PurchaseDisable1"));
				return;
			}
			if (this._platformProductId == null) {
				AlertPopup.Create (Localization.GetMessage ("BundleOfferPopup.PurchaseDisableAtMoment"));
				return;
			}
			this.Buy (this._platformProductId, this._offer);
		}
	}
}
