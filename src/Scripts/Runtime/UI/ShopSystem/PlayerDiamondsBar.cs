/*
 * Shows the player's diamond count, updated through the player's change event while enabled; the
 * optional button opens the diamond shop.
 */
using BravelandOnline.Core;
using UnityEngine;

namespace BravelandOnline
{
	public class PlayerDiamondsBar : MonoBehaviour
	{
		public TextMesh amountText;

		public PPButtonBase button;

		/// <summary>
		/// The listener only fires on changes, so the current count is written once here.
		/// </summary>
		private void Start ()
		{
			HandleDiamondsChanged (Player.current);
			if ((bool)button) {
				button.Tap = delegate {
					DiamondShopPopup.SpawnDiamondShop ();
				};
			}
		}

		private void OnEnable ()
		{
			Player.current.onDiamondsChanged.AddListener (HandleDiamondsChanged);
		}

		private void OnDisable ()
		{
			Player.current.onDiamondsChanged.RemoveListener (HandleDiamondsChanged);
		}

		private void HandleDiamondsChanged (Player p)
		{
			amountText.text = p.diamonds.ToString ();
		}
	}
}
