/*
 * Sells a gold lot for diamonds: a confirmation prompt shows the gold amount and the price with
 * the diamond word declined to match the number, and on Yes the diamonds are spent, the gold is
 * credited, the purchase is logged and the player is saved.
 */
using RalteNex;
using BravelandOnline.Core;
using LitJson;

namespace BravelandOnline
{
	public class GoldShopSlot : CurrencyShopSlot
	{
		public override void OnBuy()
		{
			if (this.lot != null)
			{
				PromptPopup.Create(string.Format(Localization.GetMessage("GoldShopSlot.BuyGold"), this.lot.totalAmount, this.lot.price, PPText.Decline(this.lot.price, Localization.GetMessage("Common.Diamond"), Localization.GetMessage("Common.DiamondGenitive"), Localization.GetMessage("Common.DiamondGenitivePlural"))), 1.0f, 1.0f).onResult = delegate (PromptPopup p)
				{
					if (p.result == PromptPopupResult.Yes)
					{
						// If spending fails, the not-enough popup opens and no gold is credited or
						// logged.
						if (!Player.current.SpendDiamonds(this.lot.price, "Gold", this.lot.numPack))
						{
							DiamondShopPopup.ShowNotEnough();
							return;
						}
						Player.current.AddGold(this.lot.totalAmount);
						JObject log = new JObject(3);
						log.Add("gold", this.lot.totalAmount);
						log.Add("num_pack", this.lot.numPack);
						// The price is logged as a negative number because the diamonds leave the
						// balance.
						log.Add("diamonds", -this.lot.price);
						Player.current.LogAction("buy.gold", log);
						Player.current.Save(false);
					}
				};
			}
		}
	}
}
