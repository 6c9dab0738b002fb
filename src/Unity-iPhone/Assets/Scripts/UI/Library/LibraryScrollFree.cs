/*
 * Shows the free library scroll: while the player's free scroll count is above zero, the button is
 * enabled and the count and free label are shown; otherwise the timer until more scrolls is shown
 * instead. Start wires the tap handler, and Update repeats the same display each frame so the
 * widget follows the count as it changes. A tap consumes one scroll, shows the spell chest result
 * and saves the player.
 */
using BravelandOnline.Core;
using RalteNex;
using UnityEngine;

namespace BravelandOnline
{
	/// <summary>
	/// Бесплатный свиток в библиотеке.
	/// </summary>
	public class LibraryScrollFree : MonoBehaviour
	{
		/// <summary>
		/// Кнопка взятия свитка.
		/// </summary>
		public PPButtonBase applyButton;

		/// <summary>
		/// Метка: Бесплатно.
		/// </summary>
		public PPTextMesh freeLabel;

		/// <summary>
		/// Количество дополнительных свитков.
		/// </summary>
		public PPTextMesh countLabel;

		/// <summary>
		/// Для сокрытия таймера.
		/// </summary>
		public PPOpacityController timerOpacity;

		/// <summary>
		/// Таймер до доступности свитка.
		/// </summary>
		public TimerGroup timer;

		private ScrollFree _scroll;

		void Start()
		{
			_scroll = Player.current.scrollFree;

			applyButton.IsEnabled = _scroll.count > 0;
			// A count of 3 shows as "x3", and a count of zero shows nothing.
			countLabel.text = _scroll.count > 0 ? "x"+_scroll.count : string.Empty;
			freeLabel.text = _scroll.count > 0 ? Localization.GetMessage("SpellsLibraryPopup.FreeScrollContentCost2") : string.Empty;
			timerOpacity.opacity = _scroll.count > 0 ? 0 : 1;
			timer.Set(_scroll.secondsToChest);
			applyButton.Tap = OnTap;
		}

		void Update()
		{
			applyButton.IsEnabled = _scroll.count > 0;
			freeLabel.text = _scroll.count > 0 ? Localization.GetMessage("SpellsLibraryPopup.FreeScrollContentCost2") : string.Empty;
			timerOpacity.opacity = _scroll.count > 0 ? 0 : 1;
			timer.Set(_scroll.secondsToChest);
			countLabel.text = _scroll.count > 0 ? "x"+_scroll.count : string.Empty;
		}

		void OnTap(PPButtonBase b)
		{
			var res = _scroll.Consume();
			// A null result means nothing was granted, so no popup is shown and nothing is saved.
			if (res == null) return;	
			CommonUI.current.MakeChestResultPopup(res, ChestResultType.Spells);
			Player.current.Save(false);
		}
	}
}
