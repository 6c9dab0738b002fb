/*
 * Displays one offer in the offer bar. After textures finish loading it fades in, wires its button
 * to present the offer, and then every frame updates a countdown that is hidden while the offer
 * has no time left. A static helper maps offer icon keys to sprite animations.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BravelandOnline.Core;
using UnityEngine;

namespace BravelandOnline
{
	public class OfferBarSlot : MonoBehaviour
	{
		public PPSprite icon;

		[SerializeField]
		private PPOpacityController _opacityController;

		/// <summary>
		/// Vertical space OfferBar reserves for this slot when stacking.
		/// </summary>
		[SerializeField]
		private float _height;

		[SerializeField]
		private TimerGroup _timer;

		[SerializeField]
		private PPOpacityController _timerOpacity;

		[SerializeField]
		private PPButtonBase _button;

		/// <summary>
		/// Starts false, so the timer is hidden on the first frame without remaining time.
		/// </summary>
		private bool _timerHidden;

		public float height {
			get {
				return _height;
			}
		}

		public Offer offer {
			get;
			private set;
		}

		/// <summary>
		/// OfferBar calls this right after creating the slot; Start only reads the offer after its
		/// first yield, so the value is in place by then.
		/// </summary>
		public void Initialize (Offer offer)
		{
			this.offer = offer;
		}

		private IEnumerator Start ()
		{
			yield return null;
			while (PPTextureManager.current.isLoading) {
				yield return null;
			}
			_opacityController.opacity = 1f;
			if (offer != null) {
				_button.Tap = OnButtonTap;
			}
			while (true) {
				double? time = offer.secondsLeft;
				if (time.HasValue && time > 0.0) {
					if (_timerHidden) {
						_timerOpacity.opacity = 1f;
						_timerHidden = false;
					}
					// Remaining time is truncated to whole seconds for the timer.
					_timer.Set ((int)time.Value);
				} else if (!_timerHidden) {
					_timerOpacity.opacity = 0f;
					_timerHidden = true;
				}
				yield return null;
			}
		}

		/// <summary>
		/// Plays the animation for a known key in the sprite's current bundle. Keys starting with
		/// "league_" load the Duels2Popup bundle and switch to it only if it holds an animation of
		/// that name. Returns false, with the sprite untouched, for a null or unknown key.
		/// </summary>
		public static bool TryConfigureIcon (PPSprite sprite, string icon)
		{
			switch (icon) {
			case "diamonds":
				sprite.Play ("diamond");
				return true;
			case "gold":
				sprite.Play ("coin");
				return true;
			case "king":
				sprite.Play ("king");
				return true;
			case "chest_free":
				sprite.Play ("chest1");
				return true;
			case "chest_normal":
				sprite.Play ("chest2");
				return true;
			case "chest_premium_small":
				sprite.Play ("chest3");
				return true;
			case "chest_premium":
				sprite.Play ("chest4");
				return true;
			case "chest":
				sprite.Play ("chest");
				return true;
			case "salesman_east_01":
				sprite.Play ("salesman_east_01");
				return true;
			case "salesman_east_02":
				sprite.Play ("salesman_east_02");
				return true;
			case "salesman_east_03":
				sprite.Play ("salesman_east_03");
				return true;
			case "salesman_west":
				sprite.Play ("salesman_west");
				return true;
			default:
				if (icon != null && icon.StartsWith ("league_")) {
					PPSpriteBundle bundle = PPSpriteBundle.Load ("Duels2Popup");
					PPSpriteAnimation animation;
					if (bundle != null && bundle.FindAnimation (icon, out animation)) {
						sprite.ChangeBundle (bundle, icon);
						return true;
					}
				}
				return false;
			}
		}

		private void OnButtonTap (PPButtonBase obj)
		{
			if (offer != null) {
				offer.Present ();
			}
		}
	}
}
