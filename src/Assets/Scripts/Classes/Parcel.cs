/*
 * Turns parcel records from JSON into player rewards and into the popups that announce them. A
 * Parcel is built from one JSON object: its main ParcelItem is read from the same top-level
 * fields, and any "extraItems" entries become further ParcelItems. For each item, CheckConsume
 * tests whether it can be granted. The Consume coroutine then applies the reward to the player,
 * appends an entry to the shared log object, and can add a ParcelConsumedResult to a
 * caller-supplied list. Each of those results has a Display coroutine that the caller runs later,
 * with a mode that picks the message wording.
 */
using System;
using System.Collections.Generic;
using LitJson;
using RalteNex;
using UnityEngine;

namespace BravelandOnline.Core
{
  /// <summary>
  /// One reward inside a parcel: a type, an id whose meaning depends on the type, a level, an
  /// amount, and two optional JSON objects that only some types read.
  /// </summary>
  public struct ParcelItem
  {
    public ParcelItemType type;
    // ReSharper disable once InconsistentNaming
    public string itemId;
    public int itemLevel;
    public int amount;
    /// <summary>
    /// Optional extra data: "chestResults" and "isLimited" for chest types, and "commonOnly" and
    /// "offerId" for suitable items.
    /// </summary>
    public JObject extra;
    /// <summary>
    /// Filled from the "creaturePlayerParams" key, not a key of the same name; only the
    /// CreaturePlayer branch of Consume reads it.
    /// </summary>
    public JObject extraParams;

    public ParcelItem(JValue json)
    {
      this.type = (ParcelItemType)json.Int("type");
      this.itemId = json.String("itemId");
      this.itemLevel = json.Int("itemLevel");
      this.amount = json.Int("amount");
      this.extra = json.Object("extra");
      this.extraParams = json.Object("creaturePlayerParams");
    }

    /// <summary>
    /// Tells whether the item can be granted on this client, without changing any state. Every
    /// typed branch except the currency ones first rejects a null or empty itemId. It then checks
    /// the id against the static lists in Parcel, a metadata lookup, a table, or an enum name. Any
    /// type not listed falls to default and returns false.
    /// </summary>
    public bool CheckConsume()
    {
      switch (this.type)
      {
        // These types carry no id, so they always pass; Consume itself does nothing for None.
        case ParcelItemType.None:
        case ParcelItemType.Diamonds:
        case ParcelItemType.Gold:
          return true;
        case ParcelItemType.Chest:
          if (string.IsNullOrEmpty(this.itemId)) return false;
          return Array.IndexOf(Parcel.ChestTypes, this.itemId) >= 0;
        case ParcelItemType.Creature:
        case ParcelItemType.CreaturePercent:
          {
            if (string.IsNullOrEmpty(this.itemId)) return false;
            CreatureMetadata creature = CreatureMetadata.Find(this.itemId);
            // The creature must exist and also be available to this player, so a known creature
            // can still be rejected.
            if (!creature || !creature.CheckAvailableForPlayer()) return false;
            return true;
          }
        case ParcelItemType.Scroll:
          if (string.IsNullOrEmpty(this.itemId)) return false;
          return Array.IndexOf(Parcel.ScrollTypes, this.itemId) >= 0;
        case ParcelItemType.Item:
          {
            if (string.IsNullOrEmpty(this.itemId)) return false;
            Item item = Item.Find(this.itemId);
            if (!item) return false;
            return true;
          }
        case ParcelItemType.ItemResources:
          {
            if (string.IsNullOrEmpty(this.itemId)) return false;
            int index = Tables.FindItemResourceIndex(this.itemId);
            if (index < 0) return false;
            return true;
          }
        case ParcelItemType.Spell:
          {
            if (string.IsNullOrEmpty(this.itemId)) return false;
            Spell spell = Spell.Find(this.itemId);
            if (!spell) return false;
            return true;
          }
        case ParcelItemType.ItemAmulet:
          {
            if (string.IsNullOrEmpty(this.itemId)) return false;
            Item amulet = Item.Find(this.itemId);
            if (!amulet) return false;
            return true;
          }
        // For this type the id is a CraftingRecipeType name; Enum.Parse throws ArgumentException
        // on an unknown name, and that is turned into false. The parsed value is not used further.
        case ParcelItemType.SuitableItem:
          {
            if (string.IsNullOrEmpty(this.itemId)) return false;
            CraftingRecipeType recipeType;
            try
            {
              recipeType = (CraftingRecipeType)Enum.Parse(typeof(CraftingRecipeType), this.itemId);
            }
            catch (ArgumentException)
            {
              return false;
            }
            return true;
          }
        case ParcelItemType.Skin:
          {
            if (string.IsNullOrEmpty(this.itemId)) return false;
            SkinMetadata skin = SkinMetadata.Find(this.itemId);
            if (!skin) return false;
            return true;
          }
        // Only a non-empty id is needed here, because Consume picks the creature from extraParams
        // and never looks it up by itemId.
        case ParcelItemType.CreaturePlayer:
          {
            if (string.IsNullOrEmpty(this.itemId)) return false;
            return true;
          }
        case ParcelItemType.Blessing:
          {
            if (string.IsNullOrEmpty(this.itemId)) return false;
            int index = Array.IndexOf(Parcel.BlessingTypes, this.itemId);
            if (index < 0) return false;
            return true;
          }
        case ParcelItemType.ChestResources:
          {
            if (string.IsNullOrEmpty(this.itemId)) return false;
            for (int i = 0; i < Tables.ChestResourcesTypes.Length; i++)
            {
              Tables.ChestResourcesType chestResourcesType = Tables.ChestResourcesTypes[i];
              if (chestResourcesType.id == this.itemId)
              {
                return true;
              }
            }

            return false;
          }
        case ParcelItemType.ChestRandom:
          {
            if (string.IsNullOrEmpty(this.itemId)) return false;
            for (int i = 0; i < ChestRandom.ChestTypes.Length; i++)
            {
              KeyValuePair<string, int> chestType = ChestRandom.ChestTypes[i];
              if (chestType.Key == this.itemId)
              {
                return true;
              }
            }

            return false;
          }
        default:
          return false;
      }
    }

    /// <summary>
    /// Coroutine that grants the item and records it, so the caller must drive it (StartCoroutine
    /// or nested yield) for the chest branches to finish. The log object is shared across items:
    /// totals such as "diamonds" and "gold" are added to, and entries are appended to its "items"
    /// array. results may be null; when it is given, one entry is added per grant, or per chest
    /// opened. The parcel argument is only read by the SuitableItem branch.
    /// </summary>
    public System.Collections.IEnumerator Consume(Parcel parcel, Player player, JObject log, List<ParcelConsumedResult> results)
    {
      switch (this.type)
      {
        case ParcelItemType.Diamonds:
          // An amount of zero or less grants nothing and writes no log entry. Unlike other types,
          // it is not raised to 1.
          if (this.amount > 0)
          {
            player.AddDiamonds(this.amount, "Parcel", string.Empty);
            // The log keeps a running total: two diamond items of 50 and 30 written into the same
            // log leave "diamonds" at 80.
            log["diamonds"] = (JValue)(((JValue)log).Int("diamonds") + this.amount);
            {
              JArray array = ((JValue)log).EnsureArray("items");
              JObject item = new JObject(2);
              item.Add("type", this.type.ToString());
              item.Add("amount", this.amount);
              array.Add(item);
            }
            if (results != null)
            {
              results.Add(new ParcelConsumedDiamonds { amount = this.amount });
            }
          }
          break;
        case ParcelItemType.Gold:
          if (this.amount > 0)
          {
            player.AddGold(this.amount);
            log["gold"] = (JValue)(((JValue)log).Int("gold") + this.amount);
            {
              JArray array = ((JValue)log).EnsureArray("items");
              JObject item = new JObject(2);
              item.Add("type", this.type.ToString());
              item.Add("amount", this.amount);
              array.Add(item);
            }
            if (results != null)
            {
              results.Add(new ParcelConsumedGold { amount = this.amount });
            }
          }
          break;
        case ParcelItemType.Chest:
          {
            // Opens at least one chest; an amount of 0 or less is raised to 1.
            int i, amount = Mathf.Max(this.amount, 1);
            JArray logResults = null;
            // Without server-supplied "chestResults", each chest is opened locally through the
            // player's chest generator. With them, the stored results are applied instead.
            if (this.extra == null || (((JValue)this.extra).Array("chestResults")) == null)
            {
              // Each generator is called with a zero-gold cost and true, so no currency is charged
              // here. An itemId that matches none of the four names leaves generator null, and the
              // break exits the whole switch with nothing granted or logged.
              Func<GameCost, bool, ValueRef<bool>, int, System.Collections.IEnumerator> generator = null;
              if (this.itemId == "premium")
              {
                generator = player.chestPremium.ConsumeExtraCost;
              }
              else if (this.itemId == "premium_small")
              {
                generator = player.chestPremiumSmall.ConsumeExtraCost;
              }
              else if (this.itemId == "normal")
              {
                generator = player.chestNormal.ConsumeExtraCost;
              }
              else if (this.itemId == "legend")
              {
                generator = player.chestPremium.ConsumeWithLegendExtraCost;
              }
              if (generator == null) break;
              i = 0;
              // Chests are opened one after another: each generator coroutine is started on the
              // player's host behaviour and waited on before the next one starts. This path adds
              // no log entry and no result entry here.
              while (i < amount)
              {
                yield return GlobalSingleton<Player>.current.hostBehaviour.StartCoroutine(generator(new GameCost(GameCurrency.Gold, 0), true, null, -1));
                i++;
              }
            }
            else
            {
              // isLimited defaults to false when absent, and it is passed to ExtractResult
              // together with the chest type.
              bool isLimited = (bool)((JValue)this.extra).Bool("isLimited", false);
              ChestType chestType;
              switch (this.itemId)
              {
                case "premium":
                  chestType = ChestType.Premium;
                  break;
                case "premium_small":
                  chestType = ChestType.PremiumSmall;
                  break;
                case "legend":
                  chestType = ChestType.PremiumWithLegend;
                  break;
                case "normal":
                // Any unrecognised id is treated as a normal chest in this path, while the
                // generator path above skips it.
                default:
                  chestType = ChestType.Normal;
                  break;
              }

              for (i = 0; i < amount; i++)
              {
                // ExtractResult is called once per chest with the same "chestResults" array. The
                // result is applied to the player only when it is non-null.
                var result = ChestOperation.ExtractResult(((JValue)this.extra).Array("chestResults"), isLimited, chestType);
                if (result != null)
                {
                  Chest.ApplyChestResult(result);
                }

                if (result != null)
                {
                  if (logResults == null)
                  {
                    logResults = new JArray(amount);
                  }
                  JArray resultsLog = Chest.GetResultsLog(result, log);
                  logResults.Add(resultsLog);
                }

                // A result entry is added for every chest, including those whose extracted result
                // was null.
                if (results != null)
                {
                  results.Add(new ParcelConsumedChest {id = this.itemId, results = result});
                }
              }

              // The "items" log entry is written only if at least one chest produced a result;
              // each chest's log array is one element of "results".
              if (logResults != null)
              {
                JArray array = ((JValue)log).EnsureArray("items");
                JObject item = new JObject(2);
                item.Add("type", this.type.ToString());
                item.Add("results", logResults);
                array.Add(item);
              }
            }
            break;
          }
        case ParcelItemType.Creature:
        case ParcelItemType.CreaturePercent:
          {
            CreatureMetadata creature = CreatureMetadata.Find(this.itemId);
            // A creature that is missing or not available to this player is skipped silently,
            // which matches CheckConsume.
            if (!creature || !creature.CheckAvailableForPlayer()) break;

            int amount;
            // For CreaturePercent, amount is a percentage of the creature's maximum count,
            // truncated by integer division and raised to at least 1. A maximum of 40 at 25 gives
            // 10; a maximum of 3 at 10 gives 0, which becomes 1.
            if (this.type == ParcelItemType.CreaturePercent)
            {
              int maxAmount = creature.GetMaxCreatures();
              amount = Mathf.Max(1, (maxAmount * this.amount) / 100);
            }
            else
            {
              amount = Mathf.Max(this.amount, 1);
            }

            // The creature's faction is added before its units; both calls pass false.
            GlobalSingleton<Player>.current.AddFaction(creature.faction, false);
            GlobalSingleton<Player>.current.AddUnits(creature, amount, false);
            {
              JArray array = ((JValue)log).EnsureArray("items");
              JObject item = new JObject(3);
              item.Add("type", this.type.ToString());
              item.Add("id", creature.className);
              item.Add("amount", amount);
              if (this.type == ParcelItemType.CreaturePercent)
              {
                // The log keeps the raw percentage next to the computed unit count.
                item["amountPercent"] = this.amount;
              }

              array.Add(item);
            }
            if (results != null)
            {
              results.Add(new ParcelConsumedCreature { creature = creature, amount = amount });
            }
            break;
          }
        case ParcelItemType.CreaturePlayer:
          {
            int amountCreaturePlayer = 0;
            // Both the creature and its count come from Tables using extraParams; itemId is not
            // used by this branch.
            var creaturePlayer = Tables.GetPlayerCreatureBundleSlot(out amountCreaturePlayer, this.extraParams);
            GlobalSingleton<Player>.current.AddFaction(creaturePlayer.faction, false);
            GlobalSingleton<Player>.current.AddUnits(creaturePlayer, amountCreaturePlayer, false);
            {
              JArray array = ((JValue)log).EnsureArray("items");
              JObject item = new JObject(3);
              item.Add("type", this.type.ToString());
              item.Add("id", creaturePlayer.className);
              item.Add("amount", amountCreaturePlayer);

              array.Add(item);
            }
            if (results != null)
            {
              results.Add(new ParcelConsumedCreature { creature = creaturePlayer, amount = amountCreaturePlayer });
            }

            break;
          }
        case ParcelItemType.Scroll:
          {
            this.ConsumeScroll(player, log, results);
            break;
          }
        case ParcelItemType.Item:
          {
            this.ConsumeItem(player, log, results);
            break;
          }
        case ParcelItemType.ItemResources:
          {
            this.ConsumeItemResources(player, log, results);
            break;
          }
        case ParcelItemType.Spell:
          {
            this.ConsumeSpell(player, log, results);
            break;
          }
        case ParcelItemType.ItemAmulet:
          {
            this.ConsumeItemAmulet(player, log, results);
            break;
          }
        case ParcelItemType.SuitableItem:
          {
            // The offer id comes from the parent parcel's extra object, not from this item's own
            // extra.
            this.ConsumeSuitableItem(player, ((JValue)parcel.extra).Int("offerId"), log, results);
            break;
          }
        case ParcelItemType.Blessing:
          {
            this.ConsumeBlessing(player, log, results);
            break;
          }
        case ParcelItemType.Skin:
          {
            this.ConsumeSkin(player, log, results);
            break;
          }
        case ParcelItemType.ChestResources:
          {
            this.ConsumeChestResources(player, log, results);
            break;
          }
        case ParcelItemType.ChestRandom:
          {
            // Waits for the random-chest coroutine so that Consume only finishes after that chest
            // has been handled.
            yield return GlobalSingleton<Player>.current.hostBehaviour.StartCoroutine(this.ConsumeChestRandom(player, log, results));
            break;
          }
      }
    }

    /// <summary>
    /// Turns a scroll id into a level, and opens that many scrolls through ScrollFree, at least
    /// one.
    /// </summary>
    private void ConsumeScroll(Player player, JObject log, List<ParcelConsumedResult> results)
    {
      int amount = Mathf.Max(this.amount, 1);
      JArray logResults = null;
      int scrollLevel;
      switch (this.itemId)
      {
        // Levels: scroll_premium is 5, scroll_normal is 2, and any other id (including
        // scroll_free) is 1.
        case "scroll_premium":
          scrollLevel = 5;
          break;
        case "scroll_normal":
          scrollLevel = 2;
          break;
        default:
          scrollLevel = 1;
          break;
      }
      for (int i = 0; i < amount; i++)
      {
        // A null result gets no log entry but still adds a ParcelConsumedChest entry, as chests
        // do.
        List<ChestResult> result = ScrollFree.Consume(scrollLevel);
        if (result != null)
        {
          if (logResults == null)
          {
            logResults = new JArray(amount);
          }
          JArray resultsLog = Chest.GetResultsLog(result, log);
          logResults.Add(resultsLog);
        }
        if (results != null)
        {
          results.Add(new ParcelConsumedChest { id = this.itemId, results = result });
        }
      }
      // One "items" entry collects the results of every scroll opened, and it is written only when
      // at least one produced a result.
      if (logResults != null)
      {
        JArray array = ((JValue)log).EnsureArray("items");
        JObject item = new JObject(2);
        item.Add("type", this.type.ToString());
        item.Add("results", logResults);
        array.Add(item);
      }
    }

    /// <summary>
    /// Adds at least one of a catalogue item by id; an unknown id returns without a log entry.
    /// </summary>
    private void ConsumeItem(Player player, JObject log, List<ParcelConsumedResult> results)
    {
      int amount = Mathf.Max(this.amount, 1);
      Item item = Item.Find(this.itemId);
      if (!item)
      {
        return;
      }
      GlobalSingleton<Player>.current.AddItem(item, amount);
      {
        JArray array = ((JValue)log).EnsureArray("items");
        JObject itemLog = new JObject(3);
        itemLog.Add("type", this.type.ToString());
        itemLog.Add("id", item.className);
        itemLog.Add("amount", amount);
        array.Add(itemLog);
      }
      if (results != null)
      {
        results.Add(new ParcelConsumedItem { item = item, amount = amount });
      }
    }

    /// <summary>
    /// Adds an item resource only if the id has an index in the resource table. The amount is
    /// raised to at least 1.
    /// </summary>
    private void ConsumeItemResources(Player player, JObject log, List<ParcelConsumedResult> results)
    {
      int amount = Mathf.Max(this.amount, 1);
      int index = Tables.FindItemResourceIndex(this.itemId);
      if (index < 0)
      {
        return;
      }
      GlobalSingleton<Player>.current.AddItemResource(new ItemResource(this.itemId, amount));
      {
        JArray array = ((JValue)log).EnsureArray("items");
        JObject itemLog = new JObject(3);
        itemLog.Add("type", this.type.ToString());
        itemLog.Add("id", this.itemId);
        itemLog.Add("amount", amount);
        array.Add(itemLog);
      }
      if (results != null)
      {
        results.Add(new ParcelConsumedItemResources { id = this.itemId, amount = amount });
      }
    }

    /// <summary>
    /// Grants a spell by class name. If the player already has data for that spell, UpdateSlice is
    /// called on it with the amount; otherwise a new entry is added with that amount.
    /// </summary>
    private void ConsumeSpell(Player player, JObject log, List<ParcelConsumedResult> results)
    {
      int amount = Mathf.Max(this.amount, 1);
      Spell spell;
      if (string.IsNullOrEmpty(this.itemId) || !(spell = Spell.Find(this.itemId)))
      {
        return;
      }
      PlayerSpellData playerSpellData = GlobalSingleton<Player>.current.GetAvailableSpellNew(spell.className);
      if (playerSpellData == null)
      {
        GlobalSingleton<Player>.current.AddSpellNew(spell.className, amount);
      }
      else
      {
        playerSpellData.UpdateSlice(amount);
      }

      {
        JArray array = ((JValue)log).EnsureArray("items");
        JObject itemLog = new JObject(3);
        itemLog.Add("type", this.type.ToString());
        itemLog.Add("id", this.itemId);
        itemLog.Add("amount", amount);
        array.Add(itemLog);
      }
      if (results != null)
      {
        results.Add(new ParcelConsumedSpell { spell = spell, amount = amount });
      }
    }

    /// <summary>
    /// Grants an amulet: the id must resolve to an Item that is also an ItemAmulet, or nothing
    /// happens.
    /// </summary>
    private void ConsumeItemAmulet(Player player, JObject log, List<ParcelConsumedResult> results)
    {
      int amount = Mathf.Max(this.amount, 1);
      ItemAmulet amulet;
      if (string.IsNullOrEmpty(this.itemId) || !(amulet = Item.Find(this.itemId) as ItemAmulet))
      {
        return;
      }
      // The count added is the amount multiplied by a per-level factor from GetAmountWoodAmulet.
      // For example, an amount of 2 with a factor of 3 adds 6, while the log and result record 2
      // together with the level.
      int realAmount = amount * ItemAmulet.GetAmountWoodAmulet(this.itemLevel);
      GlobalSingleton<Player>.current.AddItem(amulet, realAmount);
      {
        JArray array = ((JValue)log).EnsureArray("items");
        JObject itemLog = new JObject(4);
        itemLog.Add("type", this.type.ToString());
        itemLog.Add("id", this.itemId);
        itemLog.Add("level", this.itemLevel);
        itemLog.Add("amount", amount);
        array.Add(itemLog);
      }
      if (results != null)
      {
        results.Add(new ParcelConsumedItemAmulet { amulet = amulet, amount = amount, level = this.itemLevel });
      }
    }

    /// <summary>
    /// Resolves a crafted item for the given offer. The itemId must name a CraftingRecipeType, and
    /// GetSuitableItem picks the actual item using the level, the offer, its parent offer and the
    /// "commonOnly" flag from extra.
    /// </summary>
    private void ConsumeSuitableItem(Player player, int offerId, JObject log, List<ParcelConsumedResult> results)
    {
      int amount = Mathf.Max(this.amount, 1);
      if (string.IsNullOrEmpty(this.itemId))
      {
        return;
      }
      CraftingRecipeType recipeType;
      try
      {
        recipeType = (CraftingRecipeType)Enum.Parse(typeof(CraftingRecipeType), this.itemId);
      }
      catch (ArgumentException)
      {
        return;
      }
      CraftingRecipeItemBase recipeItem;
      GameCost? cost;
      int parentOfferId = ComplexBundleSuitableItem.FindParentOfferId(offerId);
      // When GetSuitableItem returns false, no item is added and nothing is logged.
      if (!ComplexBundleSuitableItem.GetSuitableItem(out recipeItem, out cost, recipeType, this.itemLevel, offerId, parentOfferId, (bool)((JValue)this.extra).Bool("commonOnly")))
      {
        return;
      }
      Item item = recipeItem.item;
      GlobalSingleton<Player>.current.AddItem(item, amount);
      {
        JArray array = ((JValue)log).EnsureArray("items");
        JObject itemLog = new JObject(3);
        itemLog.Add("type", this.type.ToString());
        itemLog.Add("id", item.className);
        itemLog.Add("amount", amount);
        array.Add(itemLog);
      }
      if (results != null)
      {
        results.Add(new ParcelConsumedItem { item = item, amount = amount });
      }
    }

    /// <summary>
    /// Adds blessing time in whole days. The amount is raised to at least 1; "week" multiplies it
    /// by 7 and "month" by 30; any other id, including "day", keeps it as days.
    /// </summary>
    private void ConsumeBlessing(Player player, JObject log, List<ParcelConsumedResult> results)
    {
      int amount;
      switch (this.itemId)
      {
        case "day":
          amount = Mathf.Max(1, this.amount);
          break;
        case "week":
          amount = Mathf.Max(1, this.amount) * 7;
          break;
        case "month":
          amount = Mathf.Max(1, this.amount) * 30;
          break;
        default:
          amount = Mathf.Max(1, this.amount);
          break;
      }
      // Days become seconds: a "week" item with amount 2 is 14 days, which is 1,209,600 seconds.
      float time = amount * 86400f;
      GlobalSingleton<Player>.current.blessing.AddTime(time);
      {
        JArray array = ((JValue)log).EnsureArray("items");
        JObject itemLog = new JObject(5);
        itemLog.Add("type", this.type.ToString());
        itemLog.Add("id", this.itemId);
        itemLog.Add("level", this.itemLevel);
        // The log keeps the raw amount along with the total seconds, while the result entry below
        // carries the day count.
        itemLog.Add("amount", this.amount);
        itemLog.Add("time", time);
        array.Add(itemLog);
      }
      if (results != null)
      {
        results.Add(new ParcelConsumedBlessing { itemId = this.itemId, amount = amount });
      }
    }

    /// <summary>
    /// Unlocks a skin, adding its faction first; here AddFaction gets true, where the creature
    /// branches pass false. The amount is only written to the log.
    /// </summary>
    private void ConsumeSkin(Player player, JObject log, List<ParcelConsumedResult> results)
    {
      SkinMetadata skin;
      if (string.IsNullOrEmpty(this.itemId) || !(skin = SkinMetadata.Find(this.itemId)))
      {
        return;
      }
      int amount = Mathf.Max(this.amount, 1);
      GlobalSingleton<Player>.current.AddFaction(skin.faction, true);
      GlobalSingleton<Player>.current.AddSkin(skin);
      {
        JArray array = ((JValue)log).EnsureArray("items");
        JObject itemLog = new JObject(5);
        itemLog.Add("type", this.type.ToString());
        itemLog.Add("id", this.itemId);
        itemLog.Add("level", this.itemLevel);
        itemLog.Add("amount", amount);
        array.Add(itemLog);
      }
      if (results != null)
      {
        results.Add(new ParcelConsumedSkin { skin = skin });
      }
    }

    /// <summary>
    /// Finds the chest-resources definition whose id matches itemId by a linear scan. An unknown id
    /// returns with nothing granted.
    /// </summary>
    private void ConsumeChestResources(Player player, JObject log, List<ParcelConsumedResult> results)
    {
      if (string.IsNullOrEmpty(this.itemId))
      {
        return;
      }
      Tables.ChestResourcesType chestResourcesType = null;
      bool find = false;
      for (int i = 0; i < Tables.ChestResourcesTypes.Length; i++)
      {
        chestResourcesType = Tables.ChestResourcesTypes[i];
        if (chestResourcesType.id == this.itemId)
        {
          find = true;
          break;
        }
      }
      if (!find)
      {
        return;
      }
      // Generates the chest contents for the current player; the last argument is true.
      List<ChestResult> result = Tables.GenerateChestResources(GlobalSingleton<Player>.current, chestResourcesType, true);
      JArray resultsLog = Chest.GetResultsLog(result, log);
      // The single chest's log is wrapped in a one-element array so the entry has the same
      // "results" shape as the chest and scroll entries. array is never null at this point, so the
      // entry is always written.
      JArray array = new JArray(1);
      array.Add(resultsLog);
      if (array != null)
      {
        JArray array2 = ((JValue)log).EnsureArray("items");
        JObject jObject = new JObject(2);
        jObject.Add("type", this.type.ToString());
        jObject.Add("results", array);
        array2.Add(jObject);
      }
      if (result != null && results != null)
      {
        results.Add(new ParcelConsumedChestResources { chestType = chestResourcesType, result = result });
      }
    }

    /// <summary>
    /// Coroutine for a random chest. ChestRandom.ChestTypes pairs an id with an integer size, and
    /// itemId selects the pair.
    /// </summary>
    private System.Collections.IEnumerator ConsumeChestRandom(Player player, JObject log, List<ParcelConsumedResult> results)
    {
      if (string.IsNullOrEmpty(this.itemId))
      {
        yield break;
      }
      KeyValuePair<string, int> chestType = default;
      bool find = false;
      for (int i = 0; i < ChestRandom.ChestTypes.Length; i++)
      {
        KeyValuePair<string, int> sChestType = ChestRandom.ChestTypes[i];
        if (sChestType.Key == this.itemId)
        {
          chestType = sChestType;
          find = true;
          break;
        }
      }

      if (!find)
      {
        yield break;
      }

      // Without "chestResults" the chest is fetched from the player's random-chest system at zero
      // gold cost, and the coroutine waits for it. This path adds no log entry and no result
      // entry.
      if (this.extra == null || (((JValue)this.extra).Array("chestResults")) == null)
      {
        yield return GlobalSingleton<Player>.current.hostBehaviour.StartCoroutine(GlobalSingleton<Player>.current.chestRandom.GetChest(chestType.Value, new GameCost(GameCurrency.Gold, 0), null, -1));
      }
      else
      {
        ChestType chestTypeOffer;
        // Sizes 1 to 5 map to Tiny through Huge; any other value is treated as Tiny.
        switch (chestType.Value)
        {
          case 1:
            chestTypeOffer = ChestType.RandomTiny;
            break;
          case 2:
            chestTypeOffer = ChestType.RandomSmall;
            break;
          case 3:
            chestTypeOffer = ChestType.RandomAverage;
            break;
          case 4:
            chestTypeOffer = ChestType.RandomLarge;
            break;
          case 5:
            chestTypeOffer = ChestType.RandomHuge;
            break;
          default:
            chestTypeOffer = ChestType.RandomTiny;
            break;
        }
        bool isLimited = (bool)((JValue)this.extra).Bool("isLimited", false);
        var result = ChestOperation.ExtractResult(((JValue)this.extra).Array("chestResults"), isLimited, chestTypeOffer);
        if (result != null)
        {
          Chest.ApplyChestResult(result);
        }
        // The log entry is written whether or not a result was extracted; the result entry is
        // added only for a non-null result.
        JArray resultsLog = Chest.GetResultsLog(result, log);
        JArray array = new JArray(1);
        array.Add(resultsLog);
        if (array != null)
        {
          JArray array2 = ((JValue)log).EnsureArray("items");
          JObject jObject = new JObject(2);
          jObject.Add("type", this.type.ToString());
          jObject.Add("results", array);
          array2.Add(jObject);
        }
        if (result != null && results != null)
        {
          results.Add(new ParcelConsumedChestRandom {chestType = chestType, result = result});
        }
      }
    }
  }

  /// <summary>
  /// A parcel as received: an id, the main item read from the same JSON object, a source, and
  /// optional extra items.
  /// </summary>
  public struct Parcel
  {
    public int id;
    public ParcelItem item;
    public ParcelSource source;
    // ReSharper disable once InconsistentNaming
    public JObject extra;

    /// <summary>
    /// Null when the JSON has no "extraItems" or an empty array, so readers must check for null
    /// before iterating.
    /// </summary>
    public ParcelItem[] extraItems;

    /// <summary>
    /// Ids accepted by CheckConsume for the Chest type; the Chest branch of Consume handles these
    /// four names.
    /// </summary>
    public static readonly string[] ChestTypes = { "normal", "premium_small", "premium", "legend" };
    /// <summary>
    /// Ids accepted by CheckConsume for the Scroll type; ConsumeScroll gives scroll_free the
    /// default level.
    /// </summary>
    public static readonly string[] ScrollTypes = { "scroll_free", "scroll_normal", "scroll_premium" };
    /// <summary>
    /// Ids accepted by CheckConsume for the Blessing type; ConsumeBlessing turns them into day
    /// multipliers.
    /// </summary>
    public static readonly string[] BlessingTypes = { "day", "week", "month" };

    public Parcel(JValue json)
    {
      this.id = json.Int("id");
      this.item = new ParcelItem(json);
      // Only the exact string "purchase" marks a purchase; any other value or a missing one is
      // Unknown.
      this.source = json.String("source") == "purchase" ? ParcelSource.Purchase : ParcelSource.Unknown;
      this.extra = this.item.extra;
      this.extraItems = null;
      JArray extraItemsJson = json.Array("extraItems");
      if (extraItemsJson != null && extraItemsJson.Count > 0)
      {
        this.extraItems = new ParcelItem[extraItemsJson.Count];
        for (int i = 0; i < extraItemsJson.Count; i++)
        {
          this.extraItems[i] = new ParcelItem(extraItemsJson[i]);
        }
      }
    }
  }

  /// <summary>
  /// A record of one granted reward, kept so that the grant can be announced after consumption.
  /// </summary>
  public abstract class ParcelConsumedResult
  {
    /// <summary>
    /// Returns the coroutine that shows the announcement; some subclasses return null when nothing
    /// should be shown, so callers must check before running it.
    /// </summary>
    public abstract System.Collections.IEnumerator Display(ParcelConsumedResultDisplayMode mode);
  }

  public sealed class ParcelConsumedDiamonds : ParcelConsumedResult
  {
    public int amount;

    /// <summary>
    /// Nothing is shown in ForegroundPurchase mode. BackgroundPurchase uses the order wording, and
    /// every other mode uses the gift wording.
    /// </summary>
    public override System.Collections.IEnumerator Display(ParcelConsumedResultDisplayMode mode)
    {
      switch (mode)
      {
        case ParcelConsumedResultDisplayMode.ForegroundPurchase:
          return null;
      }

      string message;
      if (mode == ParcelConsumedResultDisplayMode.BackgroundPurchase)
      {
        // The amount is passed to PPText.Decline with three localized forms of the word for
        // diamond.
        message = string.Format(Localization.GetMessage("Parcel.OrderGet"), this.amount.ToString(), PPText.Decline(this.amount, Localization.GetMessage("Common.Diamond"), Localization.GetMessage("Common.DiamondGenitive"), Localization.GetMessage("Common.DiamondGenitivePlural")));
      }
      else
      {
        message = string.Format(Localization.GetMessage("Parcel.GetGift"), this.amount.ToString(), PPText.Decline(this.amount, Localization.GetMessage("Common.Diamond"), Localization.GetMessage("Common.DiamondGenitive"), Localization.GetMessage("Common.DiamondGenitivePlural")));
      }
      AlertPopup p = AlertPopup.Create(message);
      return Utilities.WaitForPopup(p);
    }
  }

  public sealed class ParcelConsumedGold : ParcelConsumedResult
  {
    public int amount;

    /// <summary>
    /// Same mode rules as diamonds: null for ForegroundPurchase, then an order or gift message with
    /// the gold amount.
    /// </summary>
    public override System.Collections.IEnumerator Display(ParcelConsumedResultDisplayMode mode)
    {
      switch (mode)
      {
        case ParcelConsumedResultDisplayMode.ForegroundPurchase:
          return null;
      }

      string message;
      if (mode == ParcelConsumedResultDisplayMode.BackgroundPurchase)
      {
        message = string.Format(Localization.GetMessage("Parcel.OrderGetGold"), this.amount.ToString());
      }
      else
      {
        message = string.Format(Localization.GetMessage("Parcel.GetGold"), this.amount.ToString());
      }
      AlertPopup p = AlertPopup.Create(message);
      return Utilities.WaitForPopup(p);
    }
  }

  /// <summary>
  /// Announces a chest or scroll that was opened; id is the parcel item's id, and results are its
  /// contents and may be null.
  /// </summary>
  public sealed class ParcelConsumedChest : ParcelConsumedResult
  {
    // ReSharper disable once InconsistentNaming
    public string id;
    public List<ChestResult> results;

    /// <summary>
    /// The title comes from the player's active chest with the same id. Scroll ids get no "chest"
    /// word appended. If no chest matches, "legend" gets its own text and anything else is called
    /// an unknown chest. The title is lowercased before it is formatted in.
    /// </summary>
    public override System.Collections.IEnumerator Display(ParcelConsumedResultDisplayMode mode)
    {
      var chests = GlobalSingleton<Player>.current.activeChests;
      string title = null;
      for (int i = 0; i < chests.Count; i++)
      {
        if (chests[i].id == this.id)
        {
          title = chests[i].GetAdjective();
          if (!this.id.Contains("scroll"))
          {
            title += " " + Localization.GetMessage("Parcel.Chest");
          }
          break;
        }
      }
      if (string.IsNullOrEmpty(title))
      {
        if (this.id == "legend")
        {
          title = Localization.GetMessage("Parcel.RandomLegendaryCreature");
        }
        else
        {
          title = Localization.GetMessage("Parcel.Unknown") + " " + Localization.GetMessage("Parcel.Chest");
        }
      }
      title = title.ToLowerInvariant();
      string str;
      switch (mode)
      {
        case ParcelConsumedResultDisplayMode.BackgroundPurchase:
          str = Localization.GetMessage("Parcel.OrderGet2");
          break;
        case ParcelConsumedResultDisplayMode.ForegroundPurchase:
          str = Localization.GetMessage("Parcel.Get");
          break;
        default:
          str = Localization.GetMessage("Parcel.GetGift2");
          break;
      }
      string message = string.Format(str, title);
      // Ids containing "scroll" show their contents as spells, and all others as creatures.
      return Wait(message, results, this.id.Contains("scroll") ? ChestResultType.Spells : ChestResultType.Creatures);
    }

    /// <summary>
    /// Shows the alert, waits frame by frame until it is gone, and only then opens the chest-result
    /// popup and waits for that one too.
    /// </summary>
    private static System.Collections.IEnumerator Wait(string message, List<ChestResult> results, ChestResultType type)
    {
      var p1 = AlertPopup.Create(message);
      while (p1)
      {
        yield return null;
      }
      var p2 = CommonUI.current.MakeChestResultPopup(results, type);
      while (p2)
      {
        yield return null;
      }
    }
  }
  
  public sealed class ParcelConsumedCreature : ParcelConsumedResult
  {
    public CreatureMetadata creature;
    public int amount;

    /// <summary>
    /// Returns null when no creature is set. Otherwise it shows a reward popup with the creature's
    /// title and the count formatted as "x" followed by the amount.
    /// </summary>
    public override System.Collections.IEnumerator Display(ParcelConsumedResultDisplayMode mode)
    {
      if (!this.creature)
      {
        return null;
      }
      string str;
      switch (mode)
      {
        case ParcelConsumedResultDisplayMode.BackgroundPurchase:
          str = Localization.GetMessage("Parcel.OrderGet");
          break;
        case ParcelConsumedResultDisplayMode.ForegroundPurchase:
          str = Localization.GetMessage("Parcel.Get2");
          break;
        default:
          str = Localization.GetMessage("Parcel.GetGift");
          break;
      }
      string message = string.Format(str, this.creature.title, "x" + this.amount.ToString());
      return Wait(RewardPopup.Create(this.creature, message, this.amount.ToString()));
    }

    /// <summary>
    /// Yields one frame at a time until the popup object is gone.
    /// </summary>
    private static System.Collections.IEnumerator Wait(Popup p)
    {
      while (p)
      {
        yield return null;
      }
    }
  }
}
