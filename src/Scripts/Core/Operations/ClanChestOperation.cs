/*
 * Handles buying and opening the clan chest as an exchange operation that can be undone. Apply
 * charges the cost, marks the chest collected under its server id, takes a snapshot of currency
 * totals and logs the purchase. Rollback undoes the collection and refunds the cost. Consume takes
 * the server's reply, turns its "chestResult" array into reward objects, applies them, shows a
 * popup and logs the outcome. ToJson and FromJson save and restore the operation. FromJson reads
 * rewards from a "results" key instead. Equality and identity rest on the server id and the
 * timestamp.
 */
using System;
using System.Collections.Generic;

using LitJson;

using UnityEngine;

namespace BravelandOnline.Core
{
    public class ClanChestOperation : ExchangeOperation
    {
        /// <summary>
        /// Returned by the type property, written to the JSON "type" field and compared in
        /// IdentifiedByJson.
        /// </summary>
        public const int TypeId = 10;

        /// <summary>
        /// Pool of equipment categories for "equipCommon" rewards. One is drawn per entry with
        /// Random.Range(0, Count), whose int upper bound is exclusive, so the index is 0 to 3.
        /// </summary>
        readonly List<CraftingRecipeType> _itemTypes = new List<CraftingRecipeType>()
        {
            CraftingRecipeType.Weapon,
            CraftingRecipeType.Armor,
            CraftingRecipeType.Boots,
            CraftingRecipeType.Belt
        };

        // Time
        long _timeStamp;

        // Price paid
        GameCost _cost;

        // Server id
        long _serverId;

        /// <summary>
        /// Filled in Apply with either gold or diamond totals. Keys are added only for those two
        /// currencies. It is also read from "balance" in FromJson and written back as-is by ToJson.
        /// </summary>
        JObject _resourceBalance;
        // Chest type
        ChestType _chestType;

        /// <summary>
        /// Null until results arrive through the constructor, Consume or FromJson. Every logging
        /// path checks it before calling Chest.FillLog, except ReportResult.
        /// </summary>
        List<ChestResult> _chestResult;

        public ClanChestOperation(JObject json)
        {
            FromJson(json);
        }

        /// <summary>
        /// serverId arrives as an int and is stored in the long field. Rewards are usually left
        /// null here and filled in later by Consume.
        /// </summary>
        public ClanChestOperation(long timestamp, ChestType chestType, GameCost cost, int serverId, List<ChestResult> chestResult = null)
        {
            _timeStamp = timestamp;
            _cost = cost;
            _serverId = serverId;
            _chestType = chestType;
            _chestResult = chestResult;
        }

        // Operation type
        public override int type
        {
            get
            {
                return TypeId;
            }
        }

        // Perform operation
        public override bool Apply()
        {
            // Returning false before Spend means that buying an already collected chest changes
            // nothing and charges nothing.
            if (Player.current.chestClan.isCollected)
                return false;
            // The cost is taken before the chest is marked collected, so a failed payment leaves
            // the chest state untouched.
            if (!Player.current.Spend(_cost, "Chest", $"Chest{_chestType.ToString()}"))
                return false;
            Player.current.chestClan.CollectChest(_serverId);
            _resourceBalance = new JObject(2);
            long spentAmount, earnedAmount;
            // Totals are recorded only for gold or diamond costs. For any other currency the
            // balance stays an empty object.
            if (_cost.currency == GameCurrency.Gold)
            {
                Player.current.TotalGoldSpendings(out spentAmount, out earnedAmount);
                _resourceBalance["goldSpent"] = spentAmount;
                _resourceBalance["goldEarned"] = earnedAmount;
            }
            else if (_cost.currency == GameCurrency.Diamonds)
            {
                Player.current.TotalDiamondsSpendings(out spentAmount, out earnedAmount);
                _resourceBalance["diamondsSpent"] = spentAmount;
                _resourceBalance["diamondsEarned"] = earnedAmount;
            }
            JObject itemData = new JObject();
            // The flag is true here and false in Rollback. This tells the log whether the cost was
            // charged or returned.
            _cost.AddToLog(itemData, true);
            itemData["timestamp"] = _timeStamp;
            itemData["serverId"] = _serverId;
            itemData["cost"] = _cost.ToJson();
            itemData["chestType"] = (int)_chestType;
            itemData["balance"] = _resourceBalance;
            // Rewards are normally absent when Apply runs, because they come from the later server
            // reply in Consume.
            if (_chestResult != null)
            {
                Chest.FillLog(itemData, _chestResult);
            }
            Player.current.LogAction($"operations.{_chestType.ToString()}ChestApply", itemData);
            return true;
        }

        // Undo operation
        public override void Rollback()
        {
            // Applies the reverse of Apply: the chest is restored first, then the cost is
            // refunded. No balance snapshot is logged.
            Player.current.chestClan.CollectChestRollback(_serverId);
            Player.current.ReturnCost(_cost);
            JObject itemData = new JObject();
            _cost.AddToLog(itemData, false);
            itemData["timestamp"] = _timeStamp;
            itemData["serverId"] = _serverId;
            itemData["cost"] = _cost.ToJson();
            itemData["chestType"] = (int)_chestType;
            Player.current.LogAction($"operations.{_chestType.ToString()}ChestRollBack", itemData);
        }

        // Inject operation data
        public override bool Consume(JObject json)
        {
            // If the reply has no "chestResult" array, extraction is skipped. The popup and report
            // then use whatever _chestResult already holds. "isLimited" defaults to false.
            JArray arr = json["chestResult"].Array();
            bool isLimited = json["isLimited"].Bool(false);
            if (arr != null)
            {
                _chestResult = ExtractResult(arr, isLimited);
                // Wrong packet
                if (_chestResult == null)
                    return true;
                Chest.ApplyChestResult(_chestResult);
            }
            // Runs whether or not new rewards were parsed, and always before the consume event is
            // logged.
            CommonUI.current.MakeChestResultPopup(_chestResult, ChestResultType.Creatures);
            ReportResult();
            return true;
        }

        // Serialize operation to JSON
        public override JObject ToJson()
        {
            JObject json = new JObject();
            json["timestamp"] = _timeStamp;
            json["type"] = type;
            json["serverId"] = _serverId;
            json["cost"] = _cost.ToJson();
            json["chestType"] = (int)_chestType;
            json["balance"] = _resourceBalance;
            if (_chestResult != null)
            {
                Chest.FillLog(json, _chestResult);
            }
            return json;
        }

        // Parse JSON structure
        public override void FromJson(JObject json)
        {
            // The success result of TryReadFromJson is ignored, so _cost is whatever the call
            // writes to its out parameter.
            GameCost.TryReadFromJson(json["cost"].Object(), out _cost);
            _timeStamp = json["timestamp"].Long();
            // A missing server id becomes -1, while a missing timestamp uses Long()'s own default.
            _serverId = json["serverId"].Long(-1);
            _chestType = (ChestType)json["chestType"].Int();
            _resourceBalance = json["balance"].Object();
            JArray arr = json["results"].Array();
            if (arr != null)
            {
                _chestResult = ExtractResult(arr, false);
            }
        }

        /// <summary>
        /// Matches an incoming JSON to this operation by type, timestamp and server id. A null JSON
        /// never matches.
        /// </summary>
        public override bool IdentifiedByJson(JObject json)
        {
            if (json == null)
                return false;
            return type == json["type"].Int() && _timeStamp == json["timestamp"].Long() && _serverId == json["serverId"].Long();
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            ClanChestOperation op = obj as ClanChestOperation;
            if (op == null)
                return false;
            // Chest type and cost are ignored. Two operations with the same server id and
            // timestamp count as equal.
            return _serverId == op._serverId && _timeStamp == op._timeStamp;
        }

        public override int GetHashCode()
        {
            // Uses the same two fields as Equals, so operations that are equal always hash alike.
            return _serverId.GetHashCode() ^ _timeStamp.GetHashCode();
        }

        /// <summary>
        /// Turns the server's reward entries into ChestResult objects in the order given. Entries
        /// with an unknown "type" are skipped silently. The itemClasses list gathers class names
        /// from equipment already picked and is passed into each later equipment roll. XP bonuses
        /// for certain chest types are added after the loop.
        /// </summary>
        private List<ChestResult> ExtractResult(JArray arr, bool isLimited)
        {
            List<ChestResult> result = new List<ChestResult>();
            List<string> itemClasses = new List<string>();
            for (int i = 0; i < arr.Count; ++i)
            {
                JValue j = arr[i];
                string itemType = j["type"].String();

                if (itemType == "gold")
                {
                    // When "gold" is missing, the player's cached free-chest gold amount is used.
                    // The "diamonds" count defaults to 1.
                    result.Add(new ChestResultGold(j["gold"].Int(Player.current.cache.goldChestFree)));
                }

                else if (itemType == "diamonds")
                {
                    result.Add(new ChestResultDiamonds(j["diamonds"].Int(1), $"Chest{_chestType.ToString()}"));
                }

                else if (itemType == "itemResource")
                {
                    JObject res = j["resource"].Object();
                    if (res != null)
                    {
                        // A resource entry without a "resource" object is dropped. A missing count
                        // defaults to 1.
                        result.Add(new ChestResultResources(res["id"].String(), res["count"].Int(1)));
                    }
                }

                else if (itemType == "unit")
                {
                    JObject unitData = j["unit"].Object();
                    // A unit whose id does not resolve through CreatureMetadata.Find is dropped
                    // rather than added.
                    if (unitData != null && CreatureMetadata.Find(unitData["id"].String()) != null)
                    {
                        // Limited rewards always use the plain unit result, whatever the chest
                        // type.
                        if (isLimited)
                        {
                            result.Add(new ChestResultUnit(CreatureMetadata.Find(unitData["id"].String()),
                                unitData["count"].Int(1)));
                        }
                        else
                        {
                            switch (_chestType)
                            {
                                case ChestType.Clan:
                                    result.Add(new ChestResultUnitClan(CreatureMetadata.Find(unitData["id"].String()),
                                      unitData["count"].Int(1)));
                                    break;
                                case ChestType.PremiumSmall:
                                    result.Add(new ChestResultUnitPremiumSmall(CreatureMetadata.Find(unitData["id"].String()),
                                    unitData["count"].Int(1)));
                                    break;
                                case ChestType.Premium:
                                    result.Add(new ChestResultUnitPremium(CreatureMetadata.Find(unitData["id"].String()),
                                    unitData["count"].Int(1)));
                                    break;
                                // PremiumWithLegend shares the Premium unit result class.
                                case ChestType.PremiumWithLegend:
                                    result.Add(new ChestResultUnitPremium(CreatureMetadata.Find(unitData["id"].String()),
                                        unitData["count"].Int(1)));
                                    break;
                                default:
                                    result.Add(new ChestResultUnit(CreatureMetadata.Find(unitData["id"].String()),
                                    unitData["count"].Int(1)));
                                    break;
                            }
                        }

                    }
                }
                else if (itemType == "xp")
                {
                    result.Add(new ChestResultXP(j["xp"].Int()));
                }
                else if (itemType == "equipCommon")
                {
                    // The tier is chosen from player level. Below 26 gives 0, 26 to 37 gives 3,
                    // and 38 or above gives 4. For example, level 30 fails "< 26", passes "< 38"
                    // and gets 3.
                    ChestResultSuitableItem item = new ChestResultSuitableItem(_itemTypes[UnityEngine.Random.Range(0, _itemTypes.Count)],
                        Player.current.level < 26 ? 0 : Player.current.level < 38 ? 3 : 4, itemClasses);
                    // Only non-empty, available items are kept. Their class name, if any, is
                    // passed on to later equipment rolls.
                    if (item != null && !item.isEmpty && item.isAvailable)
                    {
                        result.Add(item);
                        string itemClass = item.GetItemClassName();
                        if (!string.IsNullOrEmpty(itemClass))
                        {
                            itemClasses.Add(itemClass);
                        }
                    }
                }
                else if (itemType == "faction")
                {
                    string id = j["id"].String();
                    result.Add(new ChestResultHero(id));
                }
                else if (itemType == "skin")
                {
                    JObject resourceJson = j["item"].Object();
                    result.Add(new ChestResultSkin(resourceJson["id"].String()));
                }
                else if (itemType == "scroll")
                {
                    JObject resourceJson = j["spell"].Object();
                    // The scroll count defaults to 1. The spell comes from Spell.Find using the id
                    // in "spell".
                    result.Add(new ChestResultScroll(Spell.Find(resourceJson["id"].String()), resourceJson["count"].Int(1)));
                }
                else if (itemType == "Amulet")
                {
                    JObject resourceJson = j["item"].Object();
                    // The amount is read from "amountWood" and defaults to 1.
                    result.Add(new ChestResultAmulet(resourceJson["id"].String(), resourceJson["amountWood"].Int(1)));
                }
            }

            // Level is compared against float thresholds. PremiumSmall adds a 0.5 premium XP bonus
            // and Premium adds 3. Duel adds a plain 0.5 XP bonus only from level 5.
            if (_chestType == ChestType.PremiumSmall && Player.current.level >= 1.0f)
            {
                Chest.AddPremiumXPResult(result, 0.5f);
            }
            if (_chestType == ChestType.Premium && Player.current.level >= 1.0f)
            {
                Chest.AddPremiumXPResult(result, 3f);
            }
            if (_chestType == ChestType.Duel && Player.current.level >= 5.0f)
            {
                Chest.AddXPResult(result, 0.5f);
            }
            return result;
        }

        /// <summary>
        /// Logs the consume event with the final rewards. Chest.FillLog gets _chestResult without a
        /// null check, unlike the other logging paths.
        /// </summary>
        void ReportResult()
        {
            JObject itemData = new JObject();
            itemData["timestamp"] = _timeStamp;
            itemData["serverId"] = _serverId;
            itemData["chestType"] = (int)_chestType;
            Chest.FillLog(itemData, _chestResult);
            Player.current.LogAction(string.Format("operations.{0}ChestConsume", _chestType.ToString()), itemData);
        }
    }
}
