/*
 * Shows the player's gold count, updated through the player's change event while enabled; the
 * optional button opens the gold shop.
 */
using BravelandOnline.Core;
using UnityEngine;

namespace BravelandOnline
{
	public class PlayerGoldBar : MonoBehaviour
	{
		public TextMesh amountText;

		public PPButtonBase button;

		private void Start ()
		{
			HandleGoldChanged (Player.current);
			// The tap is not wired when the player's cache says gold is bought directly.
			if ((bool)button && !Player.current.cache.buyingGoldDirectly) {
				button.Tap = delegate {
					CurrencyShopPopup.SpawnGoldShop ();
				};
			}
		}

		private void OnEnable ()
		{
			Player.current.onGoldChanged.AddListener (HandleGoldChanged);
		}

		private void OnDisable ()
		{
			Player.current.onGoldChanged.RemoveListener (HandleGoldChanged);
		}

		private void HandleGoldChanged (Player p)
		{
			amountText.text = p.gold.ToString ();
		}
	}
}
