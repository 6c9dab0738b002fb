/*
 * Crafts an item from its item and resource costs. It can instead fire one of several triggered
 * sub-recipes, each picked by comparing a seeded player random value with that trigger's
 * probability. When spendImmediately is false, Craft returns a coroutine that reserves an exchange
 * operation with the server. If the player is offline and confirms, that coroutine falls back to a
 * local craft. Craft and AfterCraft pass state through the session: a skip flag and the winning
 * trigger stored under this recipe. A conversion path destroys one item for half its resources
 * plus gold.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using LitJson;
using BravelandOnline.Core;

namespace BravelandOnline {

    public class CraftingRecipeItem : CraftingRecipeItemBase {

        /// <summary>
        /// Session key that makes AfterCraft return null; only its presence is checked, not its
        /// value.
        /// </summary>
        const string SKIP_AFTERCRAFT = "skipAfterCraft";

        /// <summary>
        /// When above zero, this overrides the item's own minLevel in the minLevel property.
        /// </summary>
        public int levelAvailable;
        public bool isAccumulated;
        /// <summary>
        /// Forces isGreat to true; otherwise the item's own flag is used.
        /// </summary>
        public bool great;
        /// <summary>
        /// When above zero, this overrides the item's greatness.
        /// </summary>
        public int grade;
        public ItemResource[] resources;
        public ItemCost[] items;
        /// <summary>
        /// Candidate sub-recipes rolled in list order by Craft; marked NonSerialized, so Unity
        /// serialization does not store them.
        /// </summary>
        [NonSerialized]
        public List<CraftingRecipeItemTriggered> triggered;

        public override bool spendImmediately
        {
            get
            {
                // True sends Craft down the local roll path. A recipe with minLevel 10 and a
                // threshold of 15 is local; one with minLevel 20 and triggers goes remote.
                return this.minLevel <= Player.current.cache.vars.itemLevelMinCraft || this.triggered == null || this.triggered.Count == 0;
            }
        }
        
        public override int minLevel
        {
			get
			{
				// Returns 0 without an item; a levelAvailable of 0 falls back to the item's level.
				return this.item ? (levelAvailable > 0 ? levelAvailable : this.item.minLevel) : 0;
			}
        }

        public override bool isGreat
        {
            get
            {
                return this.item ? (this.great ? true : this.item.isGreat) : false;
            }
        }

        public override int greatness
        {
            get
            {
                // Returns -1 without an item, unlike minLevel, which returns 0.
                return this.item ? (this.grade > 0 ? this.grade : this.item.greatness) : -1;
            }
        }

        public override GameCost cost
        {
            get
            {
                return base.cost;
            }
        }

        public override void FillResourcesCost(ICraftingCostContainer costContainer)
        {
            // Capacity counts every entry, including ones skipped below.
            int capacity = (resources != null ? resources.Length : 0) + (items != null ? items.Length : 0);
            costContainer.EnsureCapacity(capacity);

            if (items != null)
            {
                for (int i = 0; i < items.Length; i++)
                {
                    // Item costs with amount 0 are still added (only negatives are skipped), while
                    // resource costs below need a positive amount.
                    if (!items[i].item || items[i].amount < 0)
                    {
                        continue;
                    }

                    costContainer.AddCost(items[i].item.GetResource(), items[i].amount);
                }
            }
            
            if(resources != null)
            {
                for (int i = 0; i < resources.Length; i++)
                {
                    // Ids with no matching resource are dropped silently.
                    CraftingResourceItemResource res = CraftingResourceItemResource.Get(resources[i].id);
                    if (res == null || resources[i].amount <= 0)
                    {
                        continue;
                    }

                    costContainer.AddCost(res, resources[i].amount);
                }
            }
        }

        public IEnumerator RemoteCraftCoroutine(CraftingSession session)
        {
            // Rebuilds the same cost list as FillResourcesCost, with the same filters, so the
            // server operation and any local fallback spend matching amounts.
            var cost = new List<CraftingResourceCost>();
            if (items != null)
            {
                for (int i = 0; i < items.Length; i++)
                {
                    if (!items[i].item || items[i].amount < 0)
                    {
                        continue;
                    }
                    cost.Add(new CraftingResourceCost(items[i].item.GetResource(), items[i].amount));
                }
            }

            if (resources != null)
            {
                for (int i = 0; i < resources.Length; i++)
                {
                    CraftingResourceItemResource res = CraftingResourceItemResource.Get(resources[i].id);
                    if (res == null || resources[i].amount <= 0)
                    {
                        continue;
                    }
                    cost.Add(new CraftingResourceCost(res, resources[i].amount));
                }
            }

            // Every exit path below closes this loader.
            var loader = LoadingPopup.Create(RalteNex.Localization.GetMessage("Common.Loading"));

            var operation = new CraftItemOperation(ExchangeOperation.GetTimestamp(), this, cost);
            // The using block disposes the request on every exit, including yield break.
            using (var r = Remote.current.ReserveExchangeOperation(operation.ToJson()))
            {
                while (r.status == RemoteRequestStatus.Working)
                {
                    yield return null;
                }

                if (r.status != RemoteRequestStatus.Success)
                {
                    // Offline: the player is asked to craft locally. The loader closes only after
                    // the answer. If they decline or the resources can't be consumed, AfterCraft
                    // is skipped.
                    if (r.error.CheckOffline())
                    {
                        var promptPopup = PromptPopup.Create(RalteNex.Localization.GetMessage("CraftingRecipeItem.OfflineCraft"));
                        yield return promptPopup.WaitForResult();
                        loader.Close();
                        if (promptPopup.result == PromptPopupResult.Yes && CraftingRecipe.ConsumeResourcesCost(this, cost))
                        {
                            base.Craft(session);
                        }
                        else
                        {
                            session.Set(SKIP_AFTERCRAFT, true);
                        }
                    }
                    else
                    {
                         // Any other failure only alerts, and AfterCraft is skipped.
                         AlertPopup.Create(RalteNex.Localization.GetMessage("HeroItemsEnchantPopupButton.OperationError"));
                        session.Set(SKIP_AFTERCRAFT, true);
                        loader.Close();
                    }
                    yield break;
                }

                // On success the crafted result arrives through the exchange operation, so the
                // local after-craft popups are skipped.
                session.Set(SKIP_AFTERCRAFT, true);

                // A server-returned operation replaces the locally built one before it is
                // recorded.
                JObject receivedOperationJson = r.result.Object("exchangeOperation");
                if (receivedOperationJson != null)
                {
                    operation = new CraftItemOperation(receivedOperationJson);
                }

                Player.current.AddExchangeOperation(operation);

                // The loader stays up until the save finishes.
                var save = SaveManager.current.Save(Player.current, false);
                while (!save.IsCompleted)
                {
                    yield return null;
                }

                loader.Close();
            }
        }
        
        public override IEnumerator Craft(CraftingSession session)
		{
            // The caller must run the returned coroutine; the local path below returns null
            // instead.
            if (!this.spendImmediately)
            {
                return RemoteCraftCoroutine(session);
            }

            // Created lazily, so it stays null when no trigger is rolled.
            JArray rolls = null;
            if (this.triggered != null)
            {
                for (int j = 0; j < this.triggered.Count; j++)
                {
                    CraftingRecipeItemTriggered trigger = this.triggered[j];
                    // Computed per trigger from the session recipe's minLevel and type, not from
                    // this recipe's.
                    int numItemSeed = Player.current.GetNumSeedItem(session.recipe.minLevel, (int)session.recipe.type);

                    // Unity object truthiness: null or destroyed triggers are skipped without a
                    // roll.
                    if (trigger)
                    {
                        float rnd = Player.current.GetRandomValue(numItemSeed);
                        if (rolls == null)
                        {
                            rolls = new JArray(1);
                        }

                        // Each roll is logged as value and chance, e.g. v 0.3, c 0.25.
                        rolls.Add(new JObject(2) { { "v", rnd }, { "c", trigger.probability } });

                        // The first trigger whose roll is below its probability wins and later
                        // ones are not rolled. With 0.3 against 0.25 this one fails and the next
                        // is tried.
                        if (rnd < trigger.probability)
                        {
                            // AfterCraft looks up this entry to show the special popup instead of
                            // the base flow.
                            session.Set(this, trigger);
                            trigger.Craft(session);
                            session.log["recipe"] = base.name;
                            session.log["rolls"] = rolls;
                            // When a trigger wins, base.Craft is not called, so only the triggered
                            // recipe crafts.
                            return null;
                        }
                    }
                }
            }
            
            base.Craft(session);

            // Rolls are logged on a normal craft only if at least one trigger was rolled.
            if (session.log != null && rolls != null)
            {
                session.log["rolls"] = rolls;
            }

            return null;
        }

        public override IEnumerator AfterCraft(CraftingSession session)
        {
            object skip;
            if (session.Get(SKIP_AFTERCRAFT, out skip))
            {
                return null;
            }

            object regularResult;
            // A stored trigger means a triggered craft happened, so the special popup flow
            // replaces the base one.
            if (session.Get(this, out regularResult))
            {
                return SpecialCraftCoroutine((CraftingRecipeItemTriggered)regularResult, session);
            }
            return base.AfterCraft(session);
        }

        public override string textConversionButton
        {
            get
            {   
                return RalteNex.Localization.GetMessage("CraftingRecipeItem.MakeOut");
            }
        }

        public override string MessageConversion1()
        {
            var output = GetConversionResult();
            return string.Format(RalteNex.Localization.GetMessage("CraftingRecipeItem.MakeOutFor"), title, output);
        }

        public override string MessageConversion2()
        {
            return string.Format(RalteNex.Localization.GetMessage("CraftingRecipeItem.DestroyFor"), title);
        }

        /// <summary>
        /// Lists half of each resource using integer division, so an amount of 5 shows 2 and an
        /// amount of 1 is left out.
        /// </summary>
        public override string GetConversionResult()
        {
            var sb = new System.Text.StringBuilder();
            if (resources != null)
            {
                for (int i = 0; i < this.resources.Length; i++)
                {
                    CraftingResourceItemResource res = CraftingResourceItemResource.Get(this.resources[i].id);
                    if (res == null || resources[i].amount <= 0 || resources[i].amount / 2 <= 0)
                    {
                        continue;
                    }
                    sb.Append(string.Format(" {0} {1},", res.title, (resources[i].amount / 2)));
                }
            }
            
            var goldAmount = GetGoldForConversion();
            // With gold, the trailing comma separates the last resource from the gold text.
            // Without gold, it is trimmed, so " Iron 2, Wood 3," becomes " Iron 2, Wood 3".
            if (goldAmount > 0)
            {
                sb.Append(" " + RalteNex.Localization.GetMessage("Common.GoldGenitivePlural") + goldAmount);
            }
            else if (sb.Length > 0)
            {
                sb.Remove(sb.Length - 1, 1);
            }

            return sb.ToString();

        }

        public override void ApplyConversion()
        {
            // Nothing is granted unless one copy of the item is actually spent.
            if(!Player.current.SpendItem(this.item, 1))
            {
                return;
            }

            var array = new JArray();
            if (resources != null && resources.Length > 0)
            {
                for (int i = 0; i < this.resources.Length; i++)
                {
                    var res = CraftingResourceItemResource.Get(this.resources[i].id);
                    if (res == null || resources[i].amount <= 0)
                    {
                        continue;
                    }
                    // Uses the same halving and skips as GetConversionResult, so the granted
                    // amounts match the text shown.
                    if (resources[i].amount / 2 > 0)
                    {
                        Player.current.AddItemResource(new ItemResource(this.resources[i].id, this.resources[i].amount / 2));
                        array.Add(new JObject(2) { { "id", this.resources[i].id }, { "amount", this.resources[i].amount / 2 } });
                    }
                }
            }

            var goldAmount = GetGoldForConversion();
            if (goldAmount > 0)
            {
                Player.current.AddGold(goldAmount);
                array.Add(new JObject(2) { { "id", "gold" }, { "amount", goldAmount } });
            }

            // Records the source class and every granted amount in the action log.
            var data = new JObject(2)
            {
                { "from", this.item.className },
                {"to", array }
            };
            
            Player.current.LogAction("item.conversion", data);
            return;
        }

        /// <summary>
        /// Each valid item cost with a recipe of the same type and title gives max(50*minLevel-100,
        /// 50)*0.5 gold per unit, tripled if the first match is a triggered recipe. The sum is
        /// floored. For minLevel 4 and amount 2: 100*0.5*2 = 100, or 300 when triggered.
        /// </summary>
        int GetGoldForConversion()
        {
            if (this.items == null || this.items.Length == 0)
            {
                return 0;
            }
            float gold = 0;
            float buf;
            for (int i = 0; i < items.Length; i++)
            {
                
                if (!items[i].item || items[i].amount < 0)
                {
                    continue;
                }

                // The lambda captures i but runs synchronously inside the loop, so it sees the
                // current index.
                var allCraft = CraftingRecipe.FindFilterSort(type, craft => { return craft.title == items[i].item.GetTitle(null); }, null);
                if (allCraft == null || allCraft.Count == 0)
                {
                    continue;
                }

                buf = (Mathf.Max((int)50 * items[i].item.minLevel - 100, 50) * 0.5f) * items[i].amount;
                if(allCraft[0] as CraftingRecipeItemTriggered)
                {
                    buf *= 3;
                }
                gold += buf;
            }
            return Mathf.FloorToInt(gold);
        }

        /// <summary>
        /// Waits until the conversion popup is gone. If the player did not choose conversion, it
        /// then waits on the equip prompt for the triggered item.
        /// </summary>
        IEnumerator SpecialCraftCoroutine(CraftingRecipeItemTriggered t, CraftingSession session)
        {
            var isConversion = false;
            var rp = RewardItemConversionPopup.Create(string.Format(RalteNex.Localization.GetMessage("CraftingRecipeItem.CreateGLItem"), title, t.title), t, 0);
            rp.onResult = delegate (RewardItemConversionPopup p)
            {
                isConversion = p.result;
            };
            while (rp)
            {
                yield return null;
            }
            if (!isConversion)
            {
                var pr = CraftingRecipeItemBase.PromptEquip(t.item, session);
            
                while (pr)
                {
                    yield return null;
                }
            }
        }
    }
}
