/*
 * Shows the player's mana as current over maximum, hidden below level 5, and lets a tap buy a full
 * refill with diamonds. A tap runs BuyRunes as a coroutine: it asks through a PromptPopup, waits
 * for the answer, then spends diamonds, adds runes and logs the action.
 */
using System;
using System.Collections;
using LitJson;
using PPTech;
using UnityEngine;
using BravelandOnline.Core;
using Random = UnityEngine.Random;
using Debug = UnityEngine.Debug;
using RalteNex;

namespace BravelandOnline
{
	public class PlayerRunesBar : MonoBehaviour
	{
		public PPOpacityController opacityController;
		public TextMesh amountText;
		public PPButtonBase button;
		public Transform container;

		private bool _shifted;

		private void Start()
		{
			HandleRunesChanged(Player.current);
			if (button)
				button.Tap = (b) =>
				{
					StartCoroutine(BuyRunes());
				};
		}

		private IEnumerator BuyRunes()
		{
			var p = Player.current;
			// The price is one diamond per missing rune, so 3 of 10 runes costs 7. At or above the
			// maximum the cost is zero or negative, and only the full-mana alert is shown.
			var cost = p.GetMaxRunes() - p.runes;
			if (cost > 0)
			{
				var popup = PromptPopup.Create(
					String.Format(Localization.GetMessage("PlayerRunesBar.RefillMana"), cost, PPText.Decline(cost, Localization.GetMessage("Common.Diamond"), Localization.GetMessage("Common.DiamondGenitive"), Localization.GetMessage("Common.DiamondGenitivePlural"))),
					1.0f,
					1.0f);

				yield return popup.WaitForResult();
				if (popup.result == PromptPopupResult.Yes)
				{
					// Runes are added only after SpendDiamonds reports success, so a failed
					// payment leaves mana unchanged.
					bool s = Player.current.SpendDiamonds(cost, "Mana", "NotBattle");
					if (s == false)
					{
						AlertPopup.Create(Localization.GetMessage("PlayerRunesBar.NotEnoughDiamond"));
						yield break;
					}
					p.AddRunes(cost);
					Player.current.LogAction("mana.refill", new JObject
					{
						{"diamonds", -cost},
						{"mana", cost},
					});
				}
				if (popup.result == PromptPopupResult.No)
					popup.Close();
			}
			else
			{
				AlertPopup.Create(Localization.GetMessage("PlayerRunesBar.FullMana"));
			}
		}

		private void OnEnable()
		{
			Player.current.onRunesChanged.AddListener(HandleRunesChanged);
			Player.current.onLevelChanged.AddListener(HandleRunesChanged);
		}

		private void OnDisable()
		{
			Player.current.onLevelChanged.RemoveListener(HandleRunesChanged);
			Player.current.onRunesChanged.RemoveListener(HandleRunesChanged);
		}

		private void HandleRunesChanged(Player p)
		{
			// Runes above the maximum display as full, e.g. 12 of 10 reads "10/10".
			amountText.text = Mathf.Min(p.runes, p.GetMaxRunes()) + "/" + p.GetMaxRunes();

			// Uses the same shifting rule as the rating bar, but at level 5 and 45 units, and
			// applies it only when the hidden state changes.
			bool shifted = p.level < 5;
			opacityController.opacity = shifted ? 0 : 1;

			if (shifted != _shifted)
			{
				_shifted = shifted;
				
				if (container)
					container.Translate(new Vector3(shifted ? 45 : -45, 0, 0), Space.World);
			}
		}
	}
}
