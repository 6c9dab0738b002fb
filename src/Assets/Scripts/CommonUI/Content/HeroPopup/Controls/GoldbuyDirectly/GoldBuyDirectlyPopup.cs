/*
 * Offers to cover a gold shortfall with diamonds. Spawn loads the prefab and stores the missing
 * gold and item id. OnConfigure prices it from the player's level and cached rates and wires both
 * buttons. Buying spends diamonds, adds exactly the missing gold, logs and saves. Closing after a
 * purchase and closing without one both hand the result to OnResult before the popup closes.
 */
using System;
using BravelandOnline.Core;
using LitJson;
using RalteNex;
using UnityEngine;

namespace BravelandOnline
{
    public class GoldBuyDirectlyPopup : Popup
    {
        public PPButtonBase closeButton;
        public PPButtonBase buyButton;
        public PPTextMesh notEnoughText;
        public PPTextMesh buyButtonText;

        /// <summary>
        /// Reset to Unknown on open; it becomes Yes after a purchase and No when the popup is
        /// closed without buying.
        /// </summary>
        [NonSerialized]
        public GoldBuyDirectlyResult result;
        int _notEnoughGold;
        int _totalDiamonds;
        string _itemId;

        public Action<GoldBuyDirectlyPopup> OnResult { get; set; }

        protected override void OnOpen()
        {
            result = GoldBuyDirectlyResult.Unknown;
        }

        public static GoldBuyDirectlyPopup Spawn(int notEnoughGold, string itemId)
        {
            var popup = (GoldBuyDirectlyPopup)Spawn(Resources.Load<Popup>("Prefabs/GoldBuyDirectlyPopup"));
            popup._notEnoughGold = notEnoughGold;
            popup._itemId = itemId;
            return popup;
        }

        protected override void OnConfigure()
        {
            // Gold per diamond is base plus level times step, rounded up to whole diamonds. With
            // base 20, step 10 and level 3, 250 gold costs 250 / 50 = 5 diamonds, while 260 gold
            // costs 6.
            _totalDiamonds = Mathf.CeilToInt((float)_notEnoughGold / (GlobalSingleton<Player>.current.cache.buyingGoldDirectlyBase + GlobalSingleton<Player>.current.level * GlobalSingleton<Player>.current.cache.buyingGoldDirectlyStep));
            notEnoughText.text = string.Format(Localization.GetMessage("GoldBuyDirectlyPopup.BuyDirect"), _notEnoughGold).WrapRich(38);
            buyButtonText.text = _totalDiamonds.ToString();
            buyButton.Tap = OnBuy;
            closeButton.Tap = delegate (PPButtonBase b)
            {
                if (result == GoldBuyDirectlyResult.Unknown)
                {
                    result = GoldBuyDirectlyResult.No;
                }

                if (OnResult != null)
                {
                    // The callback is cleared before it is invoked, so it runs at most once even
                    // if another close path follows.
                    Action<GoldBuyDirectlyPopup> f = OnResult;
                    OnResult = null;
                    f(this);
                }
                Close();
            };
        }

        void OnBuy(PPButtonBase b)
        {
            // If the spend fails, the popup stays open with its result unchanged and the diamond
            // shop prompt appears.
            if (!Player.current.SpendDiamonds(_totalDiamonds, "Gold", _itemId))
            {
                DiamondShopPopup.ShowNotEnough();
            }
            else
            {
                result = GoldBuyDirectlyResult.Yes;
                Player.current.AddGold(_notEnoughGold);
                var logData = new JObject(3);
                logData.Add("gold", (JValue)_notEnoughGold);
                logData.Add("buy_direct", (JValue)_itemId);
                // Diamonds are logged as a negative amount, since they were spent.
                logData.Add("diamonds", (JValue)(-_totalDiamonds));
                Player.current.LogAction("buy.gold_direct", logData);
                Player.current.Save();
                if (OnResult != null)
                {
                    Action<GoldBuyDirectlyPopup> f = OnResult;
                    OnResult = null;
                    f(this);
                }
                Close();
            }
        }
    }
}
