/*
 * Crafts an item: the recipe's resources are taken on the client first, and the crafted item is
 * granted only when a server reply is consumed. An operation is built either from a recipe at
 * craft time or from saved JSON through FromJson. Apply consumes the resource costs and logs
 * spending totals. Rollback returns the game cost and adds each resource amount back. Consume
 * reads the source and result item names from the reply, grants one of the result and shows a
 * popup. Operations are matched by type, timestamp and item name.
 */
using UnityEngine;
using LitJson;
using System;
using System.Collections.Generic;
using RalteNex;

namespace BravelandOnline.Core {
	public class CraftItemOperation : ExchangeOperation {
        public const int TypeId = 5;

		private long _timeStamp;
		private string _item;
		private List<CraftingResourceCost> _resourceCost;
		private GameCost _cost;
        private CraftingRecipeType _recipeType;
        /// <summary>
        /// Spending totals captured when Apply succeeds; ToJson writes them under "balance" and
        /// FromJson reads them back, so this stays null on a freshly constructed operation until
        /// Apply runs.
        /// </summary>
        private JObject _resourceBalance;

		public CraftItemOperation(JObject json) {
			FromJson(json);
		}
		
		public CraftItemOperation(long timestamp, CraftingRecipeItem recipe, List<CraftingResourceCost> resourceCost) {
            if(recipe == null) throw new ArgumentNullException("recipe");

			_timeStamp = timestamp;
            // Holds the recipe name at construction; Consume later replaces it with the reply's
            // result item, and identity checks use whichever value is current.
            _item = recipe.name;
			_cost = recipe.cost;
			_resourceCost = resourceCost;
            _recipeType = recipe.type;
		}

        #region ExchangeOperation override
        public override int type {
            get {
                return TypeId;
            }
        }
        
        public override bool Apply() {
            CraftingRecipeItemBase recipe = FindRecipeByName(_item);
            // When the resources cannot be consumed, the method returns before any log is written,
            // so the caller sees a failed Apply with nothing recorded.
            if(!CraftingRecipe.ConsumeResourcesCost(recipe, _resourceCost)) {
                AlertPopup.Create(RalteNex.Localization.GetMessage("CraftItemsPopupItem.NotEnoughResources"));
                return false;
            }
            JObject log = new JObject();
            _cost.AddToLog(log, true);
            log["timestamp"] = _timeStamp;
            log["item"] = _item;
            log["recipeType"] = (int)_recipeType;
            for(int i = 0; i < _resourceCost.Count; i++) {
                CraftingResourceCost info = _resourceCost[i];
                info.resource.Log(log, info.amount);
            }
            // The player's lifetime spending totals are snapshotted both into the log and into
            // _resourceBalance, so the serialized operation carries the same figures.
            int spentResources, earnedResources, spentItems, earnedItems;
            Player.current.TotalResourceSpendings(out spentResources, out earnedResources);
            Player.current.TotalItemSpendings(out spentItems, out earnedItems);

            _resourceBalance = new JObject(4);
            _resourceBalance["totalResourceSpent"] = spentResources;
            _resourceBalance["totalResourceEarned"] = earnedResources;
            _resourceBalance["totalItemsSpent"] = spentItems;
            _resourceBalance["totalItemsEarned"] = earnedItems;
            log["balance"] = _resourceBalance;
            Player.current.LogAction("operations.craftItemApply", log);
            return true;
        }
        
        public override void Rollback() {
            // Undoes in two steps, first returning the game cost and then adding back every
            // resource amount in the list; the log is written with the cost flagged as returned
            // (false).
            Player.current.ReturnCost(_cost);
            for(int i = 0; i < _resourceCost.Count; i++) {
                _resourceCost[i].resource.Add(_resourceCost[i].amount);
            }

            JObject log = new JObject();
            _cost.AddToLog(log, false);
            log["timestamp"] = _timeStamp;
            log["item"] = _item;
            log["recipeType"] = (int)_recipeType;
            for(int i = 0; i < _resourceCost.Count; i++) {
                CraftingResourceCost info = _resourceCost[i];
                info.resource.Log(log, info.amount);
            }
            Player.current.LogAction("operations.craftItemRollBack", log);
        }

		public override bool Consume(JObject json) {
			string productId = json.String("item");
            // From here on _item is the result item's name, so Equals, GetHashCode and
            // IdentifiedByJson compare against the result rather than the recipe.
            _item = json.String("resultItem");
            CraftingRecipeItemBase recipeProduct = FindRecipeByName(_item);
            CraftingRecipeItemBase recipe = FindRecipeByName(productId);

            // If either recipe is missing for this recipe type, the reply still counts as handled,
            // but no item is granted and nothing is logged.
            if(recipeProduct == null || recipe == null) {
                return true;
            }

            Player.current.AddItem(recipeProduct.item, 1);
            // Products priced in diamonds get a conversion popup naming both the source recipe and
            // the product; every other currency gets a plain success alert with the item title.
            if(recipeProduct.cost.currency == GameCurrency.Diamonds) {
                bool isConversion = false;
                RewardItemConversionPopup item = RewardItemConversionPopup.Create(
                    string.Format(RalteNex.Localization.GetMessage("CraftingRecipeItem.CreateGLItem"), recipe.title, recipeProduct.title),
                    recipeProduct as CraftingRecipeItemTriggered, 0);

                item.onResult = p => {
                    isConversion = p.result;
                };
            } else {
                AlertPopup.Create(string.Format(RalteNex.Localization.GetMessage("CraftingRecipeItemBase.SuccessCreate"), recipeProduct.item.GetTitle()));
            }

            JObject log = new JObject();
            log["timestamp"] = _timeStamp;
            log["item"] = _item;
            log["recipeType"] = (int)_recipeType;
            for(int i = 0; i < _resourceCost.Count; i++) {
                CraftingResourceCost info = _resourceCost[i];
                info.resource.Log(log, info.amount);
            }
            Player.current.LogAction("operations.craftItemConsume", log);
            return true;
        }

		public override JObject ToJson() {
            JObject json = new JObject();
            _cost.AddToLog(json, true);
            json["timestamp"] = _timeStamp;
            json["type"] = type;
            json["item"] = _item;
            json["recipeType"] = (int)_recipeType;
            for(int i = 0; i < _resourceCost.Count; i++) {
                CraftingResourceCost info = _resourceCost[i];
                info.resource.Log(json, info.amount);
            }
            json["balance"] = _resourceBalance;
            return json;
		}
		
		public override void FromJson(JObject json) {
			_timeStamp = json.Long("timestamp");
			// Defaulting to an empty string keeps GetHashCode from being called on null for
			// operations restored from JSON.
			_item = json.String("item") ?? string.Empty;
            _recipeType = (CraftingRecipeType)json.Int("recipeType");
            _resourceBalance = json.Object("balance");
            GameCost.TryReadFromJson(json.Object("cost"), out _cost);

            // The cost list is rebuilt from two optional arrays. Entries under "itemResources" are
            // resolved through CraftingResourceItemResource.Get, and entries under "items" through
            // the item's resource. An absent array adds nothing, so the result may be an empty
            // list but never null.
            _resourceCost = new List<CraftingResourceCost>();
            JArray arr = json.Array("itemResources");
            if(arr != null) {
                for(int i = 0; i < arr.Count; ++i) {
                    CraftingResourceItemResource item = CraftingResourceItemResource.Get(arr[i].String("id"));
                    int amount = arr[i].Int("amount");
                    _resourceCost.Add(new CraftingResourceCost(item, amount));
                }
            }
            arr = json.Array("items");
            if(arr != null) {
                for(int i = 0; i < arr.Count; ++i) {
                    CraftingResourceItem item;
                    item = Item.Find(arr[i].String("id")).GetResource();
                    int amount = arr[i].Int("amount");
                    _resourceCost.Add(new CraftingResourceCost(item, amount));
                }
            }
		}

		/// <summary>
		/// All three must match: the type id, the timestamp, and the item name as currently held in
		/// _item.
		/// </summary>
		public override bool IdentifiedByJson(JObject json) {
            if(json == null) return false;
            return type == json.Int("type")
                && _timeStamp == json.Long("timestamp")
                && _item == json.String("item");
        }

		public override bool Equals(object obj) {
			if(obj == null) return false;
			CraftItemOperation op = obj as CraftItemOperation;
			if(op == null) return false;
			return _item == op._item
                && _timeStamp == op._timeStamp;
		}
		
		/// <summary>
		/// Built from the same two fields Equals compares, so equal operations always hash alike.
		/// </summary>
		public override int GetHashCode() {
            return _item.GetHashCode() ^ _timeStamp.GetHashCode();
		}
		#endregion

		/// <summary>
		/// Searches only recipes of this operation's recipe type. It matches on the recipe item's
		/// class name, skips entries that are not CraftingRecipeItemBase or have no item, and
		/// returns the first hit or null.
		/// </summary>
		private CraftingRecipeItemBase FindRecipeByName(string name) {
            var rs = CraftingRecipe.FindFilterSort(_recipeType, 
                a => { 
                    CraftingRecipeItemBase recipe = a as CraftingRecipeItemBase;
                    if(recipe == null || recipe.item == null) return false;
                    return recipe.item.className == name;
                }, null);
            if(rs == null || rs.Count == 0) return null;
            return rs[0] as CraftingRecipeItemBase;
        }
	}
}
