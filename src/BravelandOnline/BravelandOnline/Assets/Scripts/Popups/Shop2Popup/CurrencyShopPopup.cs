/*
 * Pairs designer-assigned slot components with lot data and offers a static handler for when the
 * player lacks gold. On configure, slot i receives lot i for as many pairs as both arrays provide.
 * ShowNotEnoughGold chooses one of three responses: a direct-buy popup when the player's cache
 * flag is set, a plain alert when payments are unavailable, or a yes/no prompt that opens the gold
 * shop.
 */
using RalteNex;
using UnityEngine;
using BravelandOnline.Core;

namespace BravelandOnline
{
	public class CurrencyShopPopup : Popup
	{
		public PPButtonBase closeButton;
		
		public CurrencyShopSlot[] shopSlots;
		
		public CurrencyShopLot[] shopLots;
		
		public static CurrencyShopPopup SpawnGoldShop() 
		{
			return (CurrencyShopPopup)Popup.Spawn(Resources.Load<Popup>("Prefabs/GoldShopPopup"));
		}

		protected override void Awake()
		{
			base.Awake();
			if (closeButton)
				closeButton.Tap = CloseHandler;
		}

		/// <summary>
		/// onSuccess is called only when the direct-buy popup reports Yes. The alert and prompt
		/// branches never call it.
		/// </summary>
		public static void ShowNotEnoughGold(int notEnoughGold, string itemId, System.Action onSuccess)
		{
			if (Player.current.cache.buyingGoldDirectly)
			{
				GoldBuyDirectlyPopup.Spawn(notEnoughGold, itemId).OnResult = (GoldBuyDirectlyPopup p) =>
				{
					if (p.result == GoldBuyDirectlyResult.Yes)
						onSuccess();
				};
			}
			else if (!IapManager.current.CanMakePayments)
			{
				AlertPopup.Create(Localization.GetMessage("CurrencyShopPopup.NotEnoughGold"));
			}
			else
			{
				PromptPopup.Create(Localization.GetMessage("CurrencyShopPopup.NotEnoughGold2")).onResult = (PromptPopup p) =>
				{
					if (p.result == PromptPopupResult.Yes)
						SpawnGoldShop();
				};
			}
		}
		
		protected override void OnConfigure()
		{
			base.OnConfigure();
			ConfigureSlots();
		}
		
		private void ConfigureSlots()
		{
			int sslen = (shopSlots != null ? shopSlots.Length : 0);
			int slen = (shopLots != null ? shopLots.Length : 0);
			// With 6 slots and 4 lots, slots 0–3 are configured and slots 4 and 5 are left
			// untouched. A null array counts as length 0.
			for (int i = 0, len = Mathf.Min(sslen, slen); i < len; ++i)
				shopSlots[i].Configure(shopLots[i]);
		}
	}
}
