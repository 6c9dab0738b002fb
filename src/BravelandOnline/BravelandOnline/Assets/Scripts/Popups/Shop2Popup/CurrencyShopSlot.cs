/*
 * A base shop slot that shows a lot's amount and price and exposes an empty OnBuy hook for
 * subclasses. Configure stores the lot and rewrites both labels.
 */
using RalteNex;
using UnityEngine;

namespace BravelandOnline
{
	public class CurrencyShopSlot : MonoBehaviour
	{
		public PPTextMesh goldLabel;
		
		public PPTextMesh priceLabel;
		
		public PPButtonBase buyButton;
		
		protected CurrencyShopLot lot;
		
		protected virtual void Awake()
		{
			if (buyButton)
				buyButton.Tap = (PPButtonBase b) =>{ OnBuy(); };
		}
		
		public virtual void Configure(CurrencyShopLot newLot)
		{
			// The comparison is by reference. Passing the same lot again does nothing, so edits
			// made to that lot in place are not redrawn.
			if (lot != newLot)
			{
				lot = newLot;
				if (goldLabel)
					goldLabel.text = MakeAmountText();
				if (priceLabel)
					priceLabel.text = MakePriceText();
			}
		}
		
		public virtual void OnBuy()
		{
		}
		
		protected virtual string MakeAmountText()
		{
			int amount = 0, bonus = 0;
			if (lot != null)
			{
				amount = lot.amount;
				bonus = lot.bonus;
			}
			// Amount 1000 with bonus 250 gives the formatted 1000 followed by a green "(+250 …)"
			// suffix with the localized bonus word. A bonus of 0 adds no suffix, and a null lot
			// shows 0.
			string amountText = amount.ToString("N0", BravelandOnline.Core.Tables.NumberFormat);
			if (bonus > 0)
				amountText += " (<color=#008000>+" + bonus.ToString("N0", BravelandOnline.Core.Tables.NumberFormat) + " " + Localization.GetMessage("Common.Bonus") + "</color>)";
			return amountText;
		}

		protected virtual string MakePriceText()
		{
			// The price uses plain ToString without the table number format. A null lot shows "0".
			return (lot != null ? lot.price : 0).ToString();
		}
	}
}
