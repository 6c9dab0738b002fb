/*
 * Bundle contents that choose a craftable item for the player from a recipe type and a level
 * offset, and grant one of it. Sibling offers under the same parent share a static ban list so
 * they avoid picking the same item. LoadData calls GetSuitableItem, which skips names already
 * picked by other siblings. After the owning offer passes validation, ReadDataCompleted records
 * this pick through AddBanned. The list is cleared on every offer reset, and FindParentOfferId
 * maps an offer id back to its parent.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using BravelandOnline;
using BravelandOnline.Core;
using UnityEngine;
using LitJson;
using RalteNex;

public class ComplexBundleSuitableItem : ComplexBundleType
{
    public const string TypeId = "suitableItem";

    /// <summary>
    /// Maps a parent offer id to (child offer id, item class name) pairs, with at most one pair per
    /// child. It is created on first use.
    /// </summary>
    static Dictionary<int, List<KeyValuePair<int, string>>> s_banned;

    CraftingRecipeItemBase _itemRecipe;
    int _level;
    bool _commonOnly;

    static ComplexBundleSuitableItem()
    {
        // Subscribes once per type load, so every offer reset forgets all sibling picks.
        Offer.onResetOffers += delegate { if (s_banned != null) s_banned.Clear(); };
    }

    public ComplexBundleSuitableItem()
    {
        
    }

    public override string id
    {
        get
        {
            return _itemRecipe.item.className;
        }
    }

    public override string title
    {
        get
        {
            return _itemRecipe.item.GetTitle();
        }
    }

    public override bool hasHint
    {
        get
        {
            return true;
        }
    }

    protected override bool LoadData(int offerId, int baseOfferId, LitJson.JObject obj)
    {
        if (obj == null)
        {
            return false;
        }

        string type = obj.String("id");
        // The level is an offset below the player's level, not an absolute level; see the loop in
        // GetSuitableItem.
        _level = obj.Int("level");
        _commonOnly = obj.Bool("commonOnly");
        if (string.IsNullOrEmpty(type))
        {
            return false;
        }
        
        CraftingRecipeType recipeType;
        try
        {
            // Parses the recipe type name. WriteData stores the item's slot name under this key,
            // so that name must parse here for a reload to succeed.
            recipeType = (CraftingRecipeType)Enum.Parse(typeof(CraftingRecipeType), type);
        }
        catch (ArgumentException)
        {
            return false;
        }

        GameCost? cost;
        // The cost output is discarded; GetPreferredCost reads the recipe's cost later instead.
        if (!GetSuitableItem(out _itemRecipe, out cost, recipeType, _level, offerId, baseOfferId, _commonOnly))
        {
            return false;
        }

        return true;
    }

    public override void ReadDataCompleted(int offerId, int baseOfferId)
    {
        // Registering here, rather than in LoadData, keeps offers that failed validation from
        // banning items.
        AddBanned(baseOfferId, offerId, id);
    }

    public override void WriteData(LitJson.JObject obj)
    {
        // Only the criteria are saved, not the item itself, so a reload picks again. The result
        // can differ if the player's level or the sibling picks have changed.
        obj["id"] = _itemRecipe.item.slot.ToString();
        obj["level"] = _level;
        obj["commonOnly"] = _commonOnly;
    }

    public override void SetIcon(PPSprite sprite, FTRuntime.SwfClip clip, Material material)
    {
        UnitSpriteScaler unitSpriteScaler = sprite.transform.GetComponent<UnitSpriteScaler>();
        unitSpriteScaler.enabled = true;

        sprite.ChangeBundle(_itemRecipe.item.iconBundle, _itemRecipe.item.GetIconSprite());
    }

    public override IEnumerator Apply(GameCost? cost, ValueRef<bool> flag, int offerId)
    {
        Player.current.AddItem(_itemRecipe.item, 1);

        flag.Value = true;
        yield break;
    }

    public override GameCost? GetPreferredCost(GameCurrency currency)
    {
        // Returns the recipe cost only when the asked currency matches it; ComplexItemOffer then
        // applies its discount.
        if (_itemRecipe != null)
        {
            if (currency == _itemRecipe.cost.currency)
            {
                return _itemRecipe.cost;
            }
        }

        return null;
    }

    public override LitJson.JObject Log()
    {
        LitJson.JObject logData = new LitJson.JObject(3);
        logData.Add("id", id);
        logData.Add("amount", 1);
        logData.Add("levelIncrement", _level);
        return logData;
    }

    public override void SetHint()
    {
        CommonUI.current.MakeItemInfoPopup(null, _itemRecipe.item, 0, true);
    }

    public static bool GetSuitableItem(out CraftingRecipeItemBase item, out GameCost? cost, CraftingRecipeType type, int level, int offerId, int parentOfferId, bool commonOnly)
    {
        // Leaves out this offer's own entry, so reloading an offer can pick the same item again.
        List<string> banned = GetBannedItems(parentOfferId, offerId);
        List<CraftingRecipe> items = CraftingRecipe.FindFilterSort(type, delegate (CraftingRecipe a)
        {
            CraftingRecipeItemBase itemRecipe = a as CraftingRecipeItemBase;

            // commonOnly keeps non-diamond recipes; otherwise only positive-cost, non-gold recipes
            // are kept. Both modes drop great items, banned names and recipes above the player's
            // level.
            if (commonOnly)
            {
                if (itemRecipe == null || itemRecipe.item == null || itemRecipe.cost.currency == GameCurrency.Diamonds || itemRecipe.isGreat || (banned != null && banned.Contains(itemRecipe.item.className)))
                {
                    return false;
                }
            }
            else
            {
                if (itemRecipe == null || itemRecipe.item == null || itemRecipe.cost.currency == GameCurrency.Gold || itemRecipe.isGreat || itemRecipe.cost.value <= 0 || (banned != null && banned.Contains(itemRecipe.item.className)))
                {
                    return false;
                }
            }
            

            return (itemRecipe.type == type && Player.current.level >= a.minLevel);
        }, delegate (CraftingRecipe a, CraftingRecipe b)
        {
            // Sorts by minLevel, highest first.
            return b.minLevel.CompareTo(a.minLevel);
        });
        if (items == null || items.Count == 0)
        {
            item = null;
            cost = default(GameCost);
            return false;
        }
        
        // Ищем итем не выше допустимого уровня.
        for (int i = 0; i < items.Count; i++)
        {
            // Takes the highest recipe at or below the player's level minus the offset. Example:
            // at player level 20 with offset 5, it takes the first recipe with minLevel <= 15.
            if (items[i].minLevel <= (Player.current.level - level))
            {
                item = (CraftingRecipeItemBase)items[i];
                cost = items[i].cost;
                return true;
            }
        }

        // When every candidate is above that limit, it falls back to the highest-level candidate
        // the player still qualifies for.
        item = (CraftingRecipeItemBase)items[0];
        cost = items[0].cost;
        return true;
    }

    static void AddBanned(int parentOfferId, int offerId, string name)
    {
        // An offer without a positive parent id has no siblings to share with, so nothing is
        // recorded.
        if (parentOfferId <= 0)
        {
            return;
        }

        if (s_banned == null)
        {
            s_banned = new Dictionary<int, List<KeyValuePair<int, string>>>();
        }

        List<KeyValuePair<int, string>> banned;
        if (!s_banned.TryGetValue(parentOfferId, out banned))
        {
            s_banned[parentOfferId] = banned = new List<KeyValuePair<int, string>>();
        }

        // A repeat read for the same offer replaces its earlier pick instead of adding a second
        // one.
        for (int i = 0; i < banned.Count; i++)
        {
            if (banned[i].Key == offerId)
            {
                banned[i] = new KeyValuePair<int, string>(offerId, name);
                return;
            }
        }

        banned.Add(new KeyValuePair<int, string>(offerId, name));
    }

    static List<string> GetBannedItems(int parentOfferId, int offerId)
    {
        List<KeyValuePair<int, string>> banned;
        if (parentOfferId <= 0 || s_banned == null || !s_banned.TryGetValue(parentOfferId, out banned))
        {
            return null;
        }

        // The first pass counts the entries so the list is allocated once; it returns null when no
        // sibling has picked anything.
        int count = 0;
        for (int i = 0; i < banned.Count; i++)
        {
            if (banned[i].Key != offerId)
            {
                count++;
            }
        }
        if (count == 0)
        {
            return null;
        }

        List<string> names = new List<string>(count);
        for (int i = 0; i < banned.Count; i++)
        {
            KeyValuePair<int, string> kv = banned[i];
            if (kv.Key != offerId)
            {
                names.Add(kv.Value);
            }
        }

        return names.Count > 0 ? names : null;
    }

    public static int FindParentOfferId(int offerId)
    {
        if (offerId <= 0)
        {
            return -1;
        }

        // Searches the active offers from the end, then the cached offers, then the ban list. It
        // returns -1 for ids that are not positive or are not found.
        ReadOnlyCollection<Offer> offers = Player.current.offers.activeOffers;
        for (int i = offers.Count - 1; i >= 0; i--)
        {
            Offer offer = offers[i];
            if (offer.id == offerId)
            {
                return offer.parentId;
            }
        }

        List<OfferInfoCache> offersCache = Player.current.cache.offers.offers;
        for (int i = offersCache.Count - 1; i >= 0; i--)
        {
            OfferInfoCache offer = offersCache[i];
            if (offer.id == offerId)
            {
                return offer.parentId;
            }
        }


        if (s_banned != null)
        {
            foreach (KeyValuePair<int, List<KeyValuePair<int, string>>> kv in s_banned)
            {
                List<KeyValuePair<int, string>> banned = kv.Value;
                for (int i = banned.Count - 1; i >= 0; i--)
                {
                    if (banned[i].Key == offerId)
                    {
                        return kv.Key;
                    }
                }
            }
        }

        return -1;
    }
}
