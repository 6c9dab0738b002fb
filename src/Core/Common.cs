/*
 * GameCost pairs a currency with an amount and converts it to and from a JSON object of the form
 * {"currency": "gold" or "diamonds", "value": int}, adds it to running totals in a log object,
 * formats it for display, and opens the matching shop popup when the player cannot pay.
 * ItemResource pairs a resource id with an amount, and its id field uses an attribute that fills a
 * selection list from Tables.ItemResources.
 */
using System;
using System.Collections.Generic;
using LitJson;

namespace BravelandOnline.Core
{
    [Serializable]
    public struct GameCost
    {
        public GameCurrency currency;
        public int value;

        public GameCost(GameCurrency currency, int value)
        {
            this.currency = currency;
            this.value = value;
        }

        /// <summary>
        /// Returns false with a default cost if "currency" is missing, not a string or not one of
        /// the two known names, or if "value" is missing or not an int; for example {"currency":
        /// "diamonds", "value": 5} yields Diamonds, 5.
        /// </summary>
        public static bool TryReadFromJson(LitJson.JObject obj, out GameCost value)
        {
            LitJson.JValue val = ((LitJson.JValue)obj).Value("currency");
            if ((object)val == null || val.ValueType != LitJson.JValueType.String)
            {
                value = default(GameCost);
                return false;
            }

            switch (val.String())
            {
                case "gold":
                    value.currency = GameCurrency.Gold;
                    break;
                case "diamonds":
                    value.currency = GameCurrency.Diamonds;
                    break;
                default:
                    value = default(GameCost);
                    return false;
            }

            val = ((LitJson.JValue)obj).Value("value");
            if ((object)val == null || val.ValueType != LitJson.JValueType.Int)
            {
                value = default(GameCost);
                return false;
            }

            value.value = val.Int();
            return true;
        }

        /// <summary>
        /// Writes the same shape TryReadFromJson accepts, so a Gold or Diamonds cost round-trips;
        /// any other currency value returns null.
        /// </summary>
        public LitJson.JObject ToJson()
        {
            switch (currency)
            {
                case GameCurrency.Gold:
                    LitJson.JObject gold = new LitJson.JObject(2);
                    gold.Add("currency", (LitJson.JValue)"gold");
                    gold.Add("value", (LitJson.JValue)value);
                    return gold;
                case GameCurrency.Diamonds:
                    LitJson.JObject diamonds = new LitJson.JObject(2);
                    diamonds.Add("currency", (LitJson.JValue)"diamonds");
                    diamonds.Add("value", (LitJson.JValue)value);
                    return diamonds;
            }
            return null;
        }

        /// <summary>
        /// Adds the amount to the log's existing "gold" or "diamonds" total, or subtracts it when
        /// subtract is true; for example a total of 100 with Gold 30 and subtract becomes 70. A
        /// zero amount leaves the log untouched.
        /// </summary>
        public void AddToLog(LitJson.JObject log, bool subtract = false)
        {
            if (value == 0)
            {
                return;
            }

            switch (currency)
            {
                case GameCurrency.Gold:
                    log["gold"] = (LitJson.JValue)(((LitJson.JValue)log).Int("gold") + (subtract ? -1 : 1) * value);
                    break;
                case GameCurrency.Diamonds:
                    log["diamonds"] = (LitJson.JValue)(((LitJson.JValue)log).Int("diamonds") + (subtract ? -1 : 1) * value);
                    break;
            }
        }

        /// <summary>
        /// Passes the amount and three localized word forms to PPText.Decline, which picks the word
        /// placed after the number; an unrecognized currency gets the literal "of unknown".
        /// </summary>
        public override string ToString()
        {
            switch (currency)
            {
                case GameCurrency.Gold:
                    return string.Format("{0} {1}", value, RalteNex.PPText.Decline(value, RalteNex.Localization.GetMessage("Common.Gold"), RalteNex.Localization.GetMessage("Common.GoldPlural"), RalteNex.Localization.GetMessage("Common.GoldGenitivePlural")));
                case GameCurrency.Diamonds:
                    return string.Format("{0} {1}", value, RalteNex.PPText.Decline(value, RalteNex.Localization.GetMessage("Common.Diamond"), RalteNex.Localization.GetMessage("Common.DiamondGenitive"), RalteNex.Localization.GetMessage("Common.DiamondGenitivePlural")));
            }
            return string.Format("{0} {1}", value, "of unknown");
        }

        /// <summary>
        /// Every currency except Diamonds opens the gold popup with the shortfall, clamped at zero;
        /// for example a cost of 120 with 100 gold passes 20. The diamond popup takes no amount.
        /// </summary>
        public void ShowNotEnough(string itemId, Action onSuccess)
        {
            switch (currency)
            {
                default:
                    CurrencyShopPopup.ShowNotEnoughGold(UnityEngine.Mathf.Max(0, value - Player.current.gold), itemId, onSuccess);
                    break;
                case GameCurrency.Diamonds:
                    DiamondShopPopup.ShowNotEnough();
                    break;
            }
        }
    }

    [Serializable]
    public struct ItemResource
    {
        [ItemResourceId]
        public string id;
        public int amount;

        public ItemResource(string id, int amount)
        {
            this.id = id;
            this.amount = amount;
        }
    }

    /// <summary>
    /// Appends an (id, title) pair for each entry in Tables.ItemResources after any items already
    /// in the list.
    /// </summary>
    public class ItemResourceIdAttribute : StringSelectAttribute
    {
        public override void FillItems(List<KeyValuePair<string, string>> items)
        {
            // Grows the capacity once so the loop adds every entry without further reallocation.
            if (items.Capacity < items.Count + Tables.ItemResources.Length)
            {
                items.Capacity = items.Count + Tables.ItemResources.Length;
            }

            for (int i = 0; i < Tables.ItemResources.Length; i++)
            {
                items.Add(new KeyValuePair<string, string>(Tables.ItemResources[i].Id, Tables.ItemResources[i].GetTitle()));
            }
        }
    }
}
