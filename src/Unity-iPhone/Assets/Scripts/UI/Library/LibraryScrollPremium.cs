/*
 * Shows the premium library scroll, which is bought with diamonds after a confirmation prompt.
 * Update redraws the cost widget only when the scroll's cost changes. The button is never disabled
 * here, so affordability is checked only when the purchase is confirmed.
 */
using BravelandOnline.Core;
using RalteNex;
using UnityEngine;

namespace BravelandOnline
{
	/// <summary>
	/// Новый мудрый свиток в библиотеке.
	/// </summary>
	public class LibraryScrollPremium : MonoBehaviour
	{
		/// <summary>
		/// Кнопка взятия свитка.
		/// </summary>
		public PPButtonBase applyButton;

		/// <summary>
		/// Стоимость свитка.
		/// </summary>
		public CostGroup cost;

		/// <summary>
		/// Префаб результата получения сундука.
		/// </summary>
		public Shop2ChestResultPopup resultPopupPrototype;

		private ScrollPremium _chest; 
		private int _cost;

		void Start()
		{
			_chest = Player.current.scrollPremium;
			_cost = _chest.cost;
			cost.Set(_chest.cost);
			applyButton.enabled = true;
			applyButton.Tap = OnTap;
		}
		
		void Update()
		{
			var costCurrent = _chest.cost;
			if (_cost != costCurrent)
			{
				_cost = costCurrent;
				cost.Set(_cost);
			}
		}

		void OnTap(PPButtonBase b)
		{
			// The prompt text is filled with the cost and the diamond word declined for that
			// number.
			var p = PromptPopup.Create(
					string.Format(Localization.GetMessage("LibraryScrollPremium.SetBook"), _chest.cost,
						PPText.Decline(_chest.cost,
							Localization.GetMessage("Common.Diamond"),
							Localization.GetMessage("Common.DiamondGenitive"),
							Localization.GetMessage("Common.DiamondGenitivePlural"))));
			p.onResult = pop =>
			{
				if (pop.result != PromptPopupResult.Yes) return;
				var res = _chest.Consume();
				// A null result from Consume is treated as too few diamonds and opens the diamond
				// shop offer instead of a result popup.
				if (res == null)
				{
					DiamondShopPopup.ShowNotEnough();
					return;
				}

				CommonUI.current.MakeChestResultPopup(res, ChestResultType.Spells);
				Player.current.Save(false);
			};
		}
	}
}
