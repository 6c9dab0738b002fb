/*
 * Shows the normal library scroll, which is either available for a cost or locked behind a timer.
 * Start caches availability and cost and draws the matching state. Update redraws the cost, button
 * and opacities only when either cached value changes, while the countdown is set on every frame
 * that the scroll is locked. A tap consumes the scroll, and when that fails the gold shop opens
 * with a retry.
 */
using BravelandOnline.Core;
using UnityEngine;

namespace BravelandOnline
{
	/// <summary>
	/// Обычный свиток в библиотеке.
	/// </summary>
	public class LibraryScrollNormal : MonoBehaviour
	{
		/// <summary>
		/// Кнопка взятия свитка.
		/// </summary>
		public PPButtonBase applyButton;

		/// <summary>
		/// Для сокрытия стоимости свитка.
		/// </summary>
		public PPOpacityController opacityCost;

		/// <summary>
		/// Для сокрытия таймера.
		/// </summary>
		public PPOpacityController opacityTimer;

		/// <summary>
		/// Виджет стоимости.
		/// </summary>
		public CostGroup cost;

		/// <summary>
		/// Таймер до доступности свитка.
		/// </summary>
		public TimerGroup timer;

		private ScrollNormal _chest; 
		private bool _isAvailable;
		private int _cost; 

		void Start()
		{
			_chest = Player.current.scrollNormal;
			_isAvailable = _chest.isAvailable;
			_cost = _chest.cost;
			applyButton.IsEnabled = _isAvailable;
			opacityTimer.opacity = !_isAvailable ? 1 : 0;
			opacityCost.opacity = _isAvailable ? 1 : 0;

			if (_isAvailable) cost.Set(_chest.cost);
				else timer.Set(_chest.secondsToChest);
			applyButton.Tap = OnTap;
		}

		void Update()
		{
			var isAvailable = _chest.isAvailable;
			var costCurrent = _chest.cost;
			// Comparing against the cached values avoids resetting the cost widget and opacities
			// every frame.
			if (isAvailable != _isAvailable || _cost != costCurrent) 
			{
				_isAvailable = isAvailable;
				_cost = costCurrent;
				opacityTimer.opacity = !_isAvailable ? 1 : 0;
				opacityCost.opacity = _isAvailable ? 1 : 0;
				applyButton.IsEnabled = isAvailable;
				if (isAvailable) cost.Set(_chest.cost);
			}
			if (!isAvailable) timer.Set(_chest.secondsToChest);
		}

		void OnTap(PPButtonBase obj)
		{
			// The tap is ignored while the scroll is locked, even if the button still receives it.
			if (!_chest.isAvailable) return;
			
			var res = _chest.Consume();
			if (res == null) {
				// The shortfall passed is the cost minus current gold, so a cost of 100 with 70
				// gold asks for 30. The callback tries Consume again and stops silently if it
				// still fails.
				CurrencyShopPopup.ShowNotEnoughGold(_chest.cost - Player.current.gold, _chest.id, () =>
				{
					var res2 = _chest.Consume();
					if (res2 == null) 
					{
						return;
					}
					CommonUI.current.MakeChestResultPopup(res2, ChestResultType.Spells);
					Player.current.Save(false);					
				});
				return;
			}
			CommonUI.current.MakeChestResultPopup(res, ChestResultType.Spells);
			Player.current.Save(false);					
		}
	}
}
