/*
 * Shows the player's active offers as a vertical column of slots, three per page, with a scroller
 * button that cycles through the pages. Every offers-updated event rebuilds the current page.
 * Slots are reused and reordered where possible, created only for offers that are missing, and
 * destroyed when their offer leaves the page. The column is only laid out again when something
 * changed. Offers on every page that have a show mode are also passed to ShowSlot. ShowSlot
 * presents each one at most once per bar lifetime, after no popups are open.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BravelandOnline.Core;
using RalteNex;
using UnityEngine;

namespace BravelandOnline
{
	public class OfferBar : MonoBehaviour
	{
		public const int OffersPerPage = 3;

		[SerializeField]
		private PPSpriteButton _scroller;

		private List<OfferBarSlot> _slots;

		/// <summary>
		/// Zero-based page index, clamped on each rebuild.
		/// </summary>
		private int _index;

		/// <summary>
		/// Offer ids already handled by ShowSlot during this bar's lifetime.
		/// </summary>
		private List<int> _shownOffers;

		private void Start ()
		{
			Offers offers = Player.current.offers;
			_slots = new List<OfferBarSlot> (offers.activeOffers.Count);
			_scroller.Tap = OnScrollTap;
			offers.onOffersUpdated.AddListener (OnOffersUpdated);
			OnOffersUpdated (offers);
		}

		private void OnDestroy ()
		{
			Player.current.offers.onOffersUpdated.RemoveListener (OnOffersUpdated);
		}

		private void OnOffersUpdated (Offers offers)
		{
			System.Collections.ObjectModel.ReadOnlyCollection<Offer> activeOffers = offers.activeOffers;
			bool neeRefresh = false;
			// Slots are first dropped for offers that are no longer active at all.
			for (int num = _slots.Count - 1; num >= 0; num--) {
				OfferBarSlot offerBarSlot = _slots [num];
				if (!activeOffers.Contains (offerBarSlot.offer)) {
					_slots.RemoveAt (num);
					UnityEngine.Object.Destroy (offerBarSlot.gameObject);
					neeRefresh = true;
				}
			}
			int showableOffers = 0;
			foreach (Offer item in activeOffers) {
				if (item.isVisible && !item.isExpired) {
					showableOffers++;
				}
			}
			// Integer division truncates toward zero, so 0 showable offers gives 1 page, 3 gives
			// 1, 4 gives 2 and 7 gives 3.
			int pages = (showableOffers - 1) / 3 + 1;
			_scroller.OpacityController.opacity = ((pages > 1) ? 1f : 0f);
			// Keeps the page valid when offers disappear, for example page 2 becoming page 1 when
			// only 5 offers remain.
			_index = Mathf.Clamp (_index, 0, Mathf.Max (pages - 1, 0));
			int i = 0;
			// orderIndex is 1-based, so page 1 shows showable offers 4 to 6.
			int start = _index * 3;
			int finish = start + 3;
			int orderIndex = 0;
			for (int j = 0; j < activeOffers.Count; j++) {
				Offer offer = activeOffers [j];
				if (!offer.isVisible || offer.isExpired) {
					continue;
				}
				orderIndex++;
				// Offers off the current page get no slot but can still be auto-presented.
				if (orderIndex <= start || orderIndex > finish) {
					if (offer.showMode != OfferShowMode.None) {
						ShowSlot (offer);
					}
					continue;
				}
				// i is the next slot position; an existing slot is moved to i so the slot order
				// follows the offer order.
				int k = -1;
				for (int l = 0; l < _slots.Count; l++) {
					if (_slots [l].offer == offer) {
						k = l;
						break;
					}
				}
				if (k >= 0) {
					if (k != i) {
						OfferBarSlot item = _slots [k];
						_slots.RemoveAt (k);
						_slots.Insert (i, item);
						neeRefresh = true;
					}
					i++;
				} else {
					// CreateSlot may return nothing, in which case the offer gets no slot and i
					// does not advance.
					OfferBarSlot offerBarSlot2 = offer.CreateSlot ();
					if ((bool)offerBarSlot2) {
						offerBarSlot2.transform.AttachTo (base.transform);
						offerBarSlot2.Initialize (offer);
						_slots.Insert (i, offerBarSlot2);
						i++;
						neeRefresh = true;
					}
				}
				if (offer.showMode != OfferShowMode.None) {
					ShowSlot (offer);
				}
			}
			// Any slots left beyond i belong to offers no longer on this page and are destroyed.
			for (int num2 = _slots.Count - 1; num2 >= i; num2--) {
				OfferBarSlot offerBarSlot3 = _slots [num2];
				_slots.RemoveAt (num2);
				UnityEngine.Object.Destroy (offerBarSlot3.gameObject);
				neeRefresh = true;
			}
			if (!neeRefresh) {
				return;
			}
			// Slots stack downward by their height, the scroller sits below the last one, and its
			// touch layer is refreshed after the move.
			Vector3 localPosition = Vector3.zero;
			for (int m = 0; m < _slots.Count; m++) {
				_slots [m].transform.localPosition = localPosition;
				localPosition.y -= _slots [m].height;
			}
			_scroller.transform.localPosition = localPosition;
			_scroller.GetComponent<TouchLayerArea> ().RefreshLayer ();
		}

		private void OnScrollTap (PPButtonBase obj)
		{
			Offers offers = Player.current.offers;
			System.Collections.ObjectModel.ReadOnlyCollection<Offer> activeOffers = offers.activeOffers;
			int showableOffers = 0;
			foreach (Offer item in activeOffers) {
				if (item.isVisible && !item.isExpired) {
					showableOffers++;
				}
			}
			int pages = (showableOffers - 1) / 3 + 1;
			if (pages <= 1) {
				_index = 0;
			} else {
				// Wraps to the first page, so with 3 pages index 2 goes back to 0.
				_index = (_index + 1) % pages;
			}
			OnOffersUpdated (offers);
		}

		private void ShowSlot (Offer offer)
		{
			if (_shownOffers == null) {
				_shownOffers = new List<int> ();
			}
			if (_shownOffers.Contains (offer.id)) {
				return;
			}
			// The id is recorded before the show-mode checks, so an offer skipped here, for
			// example outside the city, is not reconsidered while this bar exists.
			_shownOffers.Add (offer.id);
			if (offer.showMode == OfferShowMode.Once && offer.lastShowTimeUtc != DateTime.MinValue) {
				return;
			}
			// City offers are only queued while a CityScreen exists.
			if (offer.showMode == OfferShowMode.City && !CityScreen.current) {
				return;
			}
			// Daily offers are skipped if they were last shown less than 24 hours ago.
			if (offer.showMode == OfferShowMode.Daily && offer.lastShowTimeUtc != DateTime.MinValue && (DateTime.UtcNow - offer.lastShowTimeUtc).TotalDays < 1.0) {
				return;
			}
			StartCoroutine (WaitShowSlot (offer));
		}

		private IEnumerator WaitShowSlot (Offer offer)
		{
			// Waits at least one frame and until no popups are open, then rechecks Once and Daily
			// because the offer may have been shown in the meantime.
			yield return null;
			while (PopupBase.popupsCount > 0) {
				yield return null;
			}
			if (offer.showMode == OfferShowMode.Once && offer.lastShowTimeUtc != DateTime.MinValue) {
				yield break;
			}
			if (offer.showMode == OfferShowMode.Daily && offer.lastShowTimeUtc != DateTime.MinValue && (DateTime.UtcNow - offer.lastShowTimeUtc).TotalDays < 1.0) {
				yield break;
			}
			offer.Present ();
		}
	}
}
