/*
 * Base for popups that need the store showcase before they can offer purchases. OnConfigure starts
 * ConfigureCoroutine unless isIapSupportRequired returns false. The coroutine waits for the
 * showcase to load, runs the subclass hooks OnShowcaseLoaded and then OnShowcaseAppear (after
 * textures finish loading), and finally calls OnConfigureFinished. Buy starts one purchase at a
 * time. WaitForPurchaseCoroutine follows it through a loading popup, reacts to the result and then
 * clears the pending purchase. Destroy closes the loading popup, releases the showcase and stops
 * any unfinished configuration.
 */
using System.Collections;
using BravelandOnline.Core;
using JetBrains.Annotations;
using RalteNex;
using UnityEngine;

namespace BravelandOnline
{
	public abstract class IapSupportPopup : Popup
	{
		/// <summary>
		/// Holds its own retain on the showcase; Destroy releases it.
		/// </summary>
		protected IapShowcase _showcase;

		/// <summary>
		/// Non-null from Buy until WaitForPurchaseCoroutine has finished handling the result; Buy
		/// refuses new purchases while it is set.
		/// </summary>
		private IapPurchase _pendingPurchase;

		protected LoadingPopup _loading;

		/// <summary>
		/// Kept so Destroy can stop configuration midway; cleared when the coroutine completes.
		/// </summary>
		protected IEnumerator _configureCoroutine;

		[UsedImplicitly]
		protected virtual bool isIapSupportRequired {
			get {
				return true;
			}
		}

		protected override void OnConfigure ()
		{
			base.OnConfigure ();
			if (this.isIapSupportRequired) {
				base.StartCoroutine (this._configureCoroutine = this.ConfigureCoroutine ());
			} else {
				this.OnConfigureFinished ();
			}
		}

		protected virtual void OnConfigureFinished ()
		{
		}

		protected override void Destroy ()
		{
			if ((bool)this._loading) {
				this._loading.Close ();
				this._loading = null;
			}
			if (this._showcase != null) {
				this._showcase.Release ();
				this._showcase = null;
			}
			if (this._configureCoroutine != null) {
				base.StopCoroutine (this._configureCoroutine);
				this._configureCoroutine = null;
			}
			base.Destroy ();
		}

		private IEnumerator ConfigureCoroutine ()
		{
			IapManager iap = IapManager.current;
			IapShowcase showcase = iap.GetShowcase ();
			// Two retains are taken: one for the local reference, released at the end of this
			// coroutine, and one for _showcase, released in Destroy.
			showcase = showcase.Retain ();
			this._showcase = showcase.Retain ();
			while (!showcase.IsLoaded) {
				yield return null;
			}
			// Subclass enumerators are stepped inline so their yields run inside this coroutine; a
			// null result means there is nothing to wait for.
			IEnumerator e = this.OnShowcaseLoaded (showcase);
			if (e != null) {
				while (e.MoveNext ()) {
					yield return e.Current;
				}
			}
			// One frame plus the texture manager going idle pass before the appear step, so
			// appearance effects start on loaded graphics.
			yield return null;
			while (PPTextureManager.current.isLoading) {
				yield return null;
			}
			e = this.OnShowcaseAppear (showcase);
			if (e != null) {
				while (e.MoveNext ()) {
					yield return e.Current;
				}
			}
			showcase.Release ();
			this._configureCoroutine = null;
			this.OnConfigureFinished ();
		}

		protected virtual IEnumerator OnShowcaseLoaded (IapShowcase showcase)
		{
			return null;
		}

		protected virtual IEnumerator OnShowcaseAppear (IapShowcase showcase)
		{
			return null;
		}

		protected void Buy (string platformProductId, Offer offer = null)
		{
			// An empty product id is ignored without any message.
			if (string.IsNullOrEmpty (platformProductId)) {
				return;
			}
			if (this._pendingPurchase != null) {
				AlertPopup.Create (Localization.GetMessage ("IapOfferPopup.WaitUntil"));
				return;
			}
			// Passes offer id 0 when the purchase is not tied to an offer.
			this._pendingPurchase = IapManager.current.Purchase (this._showcase, platformProductId, (offer != null) ? offer.id : 0);
			base.StartCoroutine (this.WaitForPurchaseCoroutine (offer));
		}

		private IEnumerator WaitForPurchaseCoroutine (Offer offer)
		{
			if (!this._loading) {
				this._loading = LoadingPopup.Create (Localization.GetMessage ("IapOfferPopup.Buy"));
			}
			// Waits until the purchase ends or reaches authorization; in the second case the
			// loading message is switched to the authorization text.
			while (!this._pendingPurchase.IsCompleted && this._pendingPurchase.Phase != IapPurchasePhase.Authorizing) {
				yield return null;
			}
			if (this._pendingPurchase.Phase == IapPurchasePhase.Authorizing) {
				if (!this._loading) {
					this._loading = LoadingPopup.Create (Localization.GetMessage ("IapOfferPopup.Authorize"));
				} else {
					this._loading.message = Localization.GetMessage ("IapOfferPopup.Authorize");
				}
			}
			while (!this._pendingPurchase.IsCompleted) {
				yield return null;
			}
			// The loading popup is handed to the purchase to configure; the Completed branch below
			// waits until that popup is gone before showing rewards.
			if ((bool)this._loading) {
				this._pendingPurchase.ConfigureLoadingPopup (this._loading);
			}
			switch (this._pendingPurchase.Result) {
			case IapPurchaseResult.OfferError:
				// For an offer error, problem code 2 ends the offer and closes the popup only if
				// the offer has endOnPurchaseUnavailable set. Code 3 always does so when there is
				// an offer. Other codes change nothing.
				switch (this._pendingPurchase.ProblemCode) {
				case 2:
					if (offer != null && offer.endOnPurchaseUnavailable) {
						offer.End ();
						base.Close ();
					}
					break;
				case 3:
					if (offer != null) {
						offer.End ();
						base.Close ();
					}
					break;
				}
				break;
			case IapPurchaseResult.Waiting:
				// Both the Waiting and the Completed results set the offerRegistration flag for
				// players whose register type is None.
				if (Player.current.cache.registerType == RegisterType.None) {
					Player.current.variables ["offerRegistration"] = true;
				}
				if (offer != null) {
					base.Close ();
				}
				break;
			case IapPurchaseResult.Completed:
				if (Player.current.cache.registerType == RegisterType.None) {
					Player.current.variables ["offerRegistration"] = true;
				}
				while ((bool)this._loading) {
					yield return null;
				}
				{
					// Each parcel result is displayed in turn, and every display coroutine
					// finishes before the next one starts.
					var e = this._pendingPurchase.ParcelResults;
					if (e != null) {
						for (int i = 0; i < e.Count; i++) {
							IEnumerator displayCoroutine = e [i].Display (ParcelConsumedResultDisplayMode.ForegroundPurchase);
							if (displayCoroutine != null) {
								while (displayCoroutine.MoveNext ()) {
									yield return displayCoroutine.Current;
								}
							}
						}
					}
				}
				yield return this.AfterPurchase (offer);
				break;
			}
			// Cleared only after the result, the reward display and AfterPurchase have all been
			// handled.
			this._pendingPurchase = null;
		}

		/// <summary>
		/// By default a purchase tied to an offer closes the popup; subclasses can override this
		/// and return an enumerator to wait on.
		/// </summary>
		protected virtual IEnumerator AfterPurchase (Offer offer)
		{
			if (offer != null) {
				base.Close ();
			}
			return null;
		}
	}
}
