/*
 * Crafts or upgrades amulets. Apply spends the game cost through the player and then consumes any
 * resource costs, refunding the game cost if the second step fails, so the spend is all or
 * nothing. Consume reads the recipe, level, amulet type and success flag from the server reply. It
 * grants a level-dependent number of matching amulet items and records per-recipe craft state in
 * the player's variables. It then logs the result and starts a coroutine that shows the result
 * popups one after another. The resource list is optional here, and every use of it checks for
 * null.
 */
using UnityEngine;
using System.Collections;
using LitJson;
using System;
using System.Collections.Generic;
using RalteNex;

namespace BravelandOnline.Core {
	
	public class CraftItemAmuletOperation : ExchangeOperation {
        public const int TypeId = 8;

		private long _timeStamp;
		private string _item;
		private List<CraftingResourceCost> _resourceCost;
		private GameCost _cost;
        private JObject _resourceBalance;

		public CraftItemAmuletOperation(JObject json) {
			FromJson(json);
		}
		
		public CraftItemAmuletOperation(long timestamp, CraftingRecipeItemAmulet amulet, List<CraftingResourceCost> resourceCost) {
            if(amulet == null) throw new ArgumentNullException("recipe");

			_timeStamp = timestamp;
            _item = amulet.name;
			_cost = amulet.cost;
			_resourceCost = resourceCost;
		}
		#region ExchangeOperation override
		public override int type {
            get {
                return TypeId;
            }
        }
        
        public override bool Apply() {
            CraftingRecipeItemBase recipe = FindRecipeByName(_item);
            // The game cost is spent first, under the "Enchant" and "Apply" labels; if that fails,
            // nothing else has been touched yet.
            if(!Player.current.Spend(_cost, "Enchant", "Apply")) {
                AlertPopup.Create(RalteNex.Localization.GetMessage("CraftItemsPopupItem.NotEnoughResources"));
                return false;
            }
            // If resource consumption fails after the cost was spent, the cost is returned before
            // reporting failure, so no partial spend remains.
            if(_resourceCost != null && !CraftingRecipe.ConsumeResourcesCost(recipe, _resourceCost)) {
                Player.current.ReturnCost(_cost);
                AlertPopup.Create(RalteNex.Localization.GetMessage("CraftItemsPopupItem.NotEnoughResources"));
                return false;
            }

            JObject log = new JObject();
            _cost.AddToLog(log, true);
            log["timestamp"] = _timeStamp;
            log["item"] = _item;
            if(_resourceCost != null) {
                for(int i = 0; i < _resourceCost.Count; i++) {
                    CraftingResourceCost info = _resourceCost[i];
                    info.resource.Log(log, info.amount);
                }
            }
            int spentResources, earnedResources;
            long spentDiamond, earnedDiamond;
            Player.current.TotalResourceSpendings(out spentResources, out earnedResources);
            // Unlike plain item crafting, the balance records diamond totals alongside resource
            // totals.
            Player.current.TotalDiamondsSpendings(out spentDiamond, out earnedDiamond);
            _resourceBalance = new JObject();
            _resourceBalance["totalResourceSpent"] = spentResources;
            _resourceBalance["totalResourceEarned"] = earnedResources;
            _resourceBalance["diamondsSpent"] = spentDiamond;
            _resourceBalance["diamondsEarned"] = earnedDiamond;
            log["balance"] = _resourceBalance;
            Player.current.LogAction("operations.craftItemAmuletApply", log);
            return true;
        }
        
        public override void Rollback() {
            Player.current.ReturnCost(_cost);
            if(_resourceCost != null) {
                for(int i = 0; i < _resourceCost.Count; i++) {
                    _resourceCost[i].resource.Add(_resourceCost[i].amount);
                }
            }

            JObject log = new JObject();
            _cost.AddToLog(log, false);
            log["timestamp"] = _timeStamp;
            log["item"] = _item;
            if(_resourceCost != null) {
                for(int i = 0; i < _resourceCost.Count; i++) {
                    CraftingResourceCost info = _resourceCost[i];
                    info.resource.Log(log, info.amount);
                }
            }
            Player.current.LogAction("operations.craftItemAmuletRollBack", log);
        }

        public override bool Consume(JObject json) {
            _item = json.String("item");
            // A missing level reads as -1, which the check below treats as an invalid reply.
            int level = json.Int("level", -1);
            string type = json.String("amuletType");
            bool success = json.Bool("success");
            CraftingRecipeItemBase recipe = FindRecipeByName(_item);

            // An unknown recipe, a missing level or a missing amulet type still returns true, so
            // the reply counts as handled with nothing granted.
            if(recipe == null || level < 0 || string.IsNullOrEmpty(type)) {
                return true;
            }

            // Picks the first ItemAmulet whose class name equals the reply's "amuletType"; with no
            // match the reply is dropped as handled.
            List<Item> itemList = Item.FindFilterSort(a => a is ItemAmulet && a.className == type, null);

            if(itemList == null || itemList.Count == 0) {
                return true;
            }

            // The number of items granted depends only on the level through GetAmountWoodAmulet.
            int amount = ItemAmulet.GetAmountWoodAmulet(level);
            Player.current.AddItem(itemList[0], amount);

            int seed = UnityEngine.Random.Range(int.MinValue, int.MaxValue);
            // Per-recipe craft data is kept in the player's variables under the recipe name and is
            // created on first use.
            var itemVariable = Player.current.variables.Object(_item);
            if(itemVariable == null) {
                Player.current.variables[_item] = new JObject(2);
                itemVariable = Player.current.variables.Object(_item);
            }

            // The global Random state is saved, reseeded to derive a fresh state for this recipe,
            // stored as JSON, and then restored, so the game's ongoing random sequence is not
            // disturbed.
            UnityEngine.Random.State currentState = UnityEngine.Random.state;
            UnityEngine.Random.InitState(seed);
            itemVariable["state"] = JsonUtility.ToJson(UnityEngine.Random.state);
            itemVariable["lastCraft"] = DateTime.Now;
            // A missing count reads as 0, so the first craft stores 1.
            itemVariable["count"] = itemVariable.Int("count", 0) + 1;
            UnityEngine.Random.state = currentState;

            JObject log = new JObject();
            log["timestamp"] = _timeStamp;
            log["recipe"] = _item;
            log["level"] = level;
            log["result"] = new JObject(3) {
                { "type", "amulet" }, 
                { "id", type },
                { "amount", amount },
            };
            if(_resourceCost != null) {
                for(int i = 0; i < _resourceCost.Count; i++) {
                    CraftingResourceCost info = _resourceCost[i];
                    info.resource.Log(log, info.amount);
                }
            }
            Player.current.LogAction("operations.craftItemAmuletConsume", log);
			// Popups run as a coroutine on the player's host behaviour, so Consume returns without
			// waiting for them.
			Player.current.hostBehaviour.StartCoroutine(ShowResult(itemList[0], level, success));
            return true;
        }

        public override JObject ToJson() {
            JObject json = new JObject();
            // The cost is written under "cost", the same key FromJson passes to
            // GameCost.TryReadFromJson.
            json["cost"] = _cost.ToJson();
            json["timestamp"] = _timeStamp;
            json["type"] = type;
            json["item"] = _item;
			if(_resourceCost != null) {
				for(int i = 0; i < _resourceCost.Count; i++) {
					CraftingResourceCost info = _resourceCost[i];
					info.resource.Log(json, info.amount);
				}
			}
            json["balance"] = _resourceBalance;
            return json;
		}
		
		public override void FromJson(JObject json) {
			_timeStamp = json.Long("timestamp");
			_item = json.String("item") ?? string.Empty;
            _resourceBalance = json.Object("balance");
            GameCost.TryReadFromJson(json.Object("cost"), out _cost);

            // The list stays null when "itemResources" is absent, which is why every loop over it
            // is guarded.
            _resourceCost = null;
            JArray arr = json.Array("itemResources");
            if(arr != null) {
                _resourceCost = new List<CraftingResourceCost>();
                for(int i = 0; i < arr.Count; ++i) {
                    CraftingResourceItemResource item = CraftingResourceItemResource.Get(arr[i].String("id"));
                    int amount = arr[i].Int("amount");
                    _resourceCost.Add(new CraftingResourceCost(item, amount));
                }
            }
		}

		public override bool IdentifiedByJson(JObject json) {
            if(json == null) return false;
            return type == json.Int("type")
                && _timeStamp == json.Long("timestamp")
                && _item == json.String("item");
        }

		public override bool Equals(object obj) {
			if(obj == null) return false;
			CraftItemAmuletOperation op = obj as CraftItemAmuletOperation;
			if(op == null) return false;
			return _item == op._item
                && _timeStamp == op._timeStamp;
		}
		
		public override int GetHashCode() {
            return _item.GetHashCode() ^ _timeStamp.GetHashCode();
		}
		#endregion

		private CraftingRecipeItemBase FindRecipeByName(string name) {
            // Unlike plain item crafting, this matches amulet recipes by recipe name rather than
            // by item class name.
            var rs = CraftingRecipe.FindFilterSort(CraftingRecipeType.Amulet, a => a.name == name, null);
            if(rs == null || rs.Count == 0) return null;
            return rs[0] as CraftingRecipeItemBase;
        }

		private IEnumerator ShowResult(Item item, int level, bool success) {
            // The popup's starting level is one below the reached level when the craft succeeded,
            // otherwise the same level. For example, level 3 with success shows a change from 2 to
            // 3, and a failure shows 3 to 3. The loop then waits until the popup object is
            // destroyed.
            CraftAmuletInfoPopup resultPopup = CommonUI.current.MakeCraftAmuletInfoPopup(item, (level - Convert.ToInt32(success)), level);
			while(resultPopup) yield return null;

			PlayerItemData itemData = Player.current.GetItem(item);
			var amount = ItemAmulet.GetAmountWoodAmulet(level);
            var newCount = itemData.amount;
            // The count before this craft is derived by subtracting the amount just granted. For
            // example, if GetAmountWoodAmulet returns 5 and the player now holds 12, the old count
            // is 7.
            var oldCount = newCount - amount;

			int minLevel, maxLevel;
			// The old and new counts give the level range shown in the accessory popup, which the
			// coroutine also waits on before ending.
			CraftingRecipeItemAmulet.GetUpgradeLevel(oldCount, newCount, out minLevel, out maxLevel);

            var uiItem = CommonUI.current.MakeItemAccessoryInfoPopup(null, item, maxLevel, true, minLevel);
			while(uiItem) yield return null;
			yield break;
		}
	}
}
