/*
 * Offers one equipment item named by "id". The item loads only if the player's maximum level
 * reaches the item's minimum level and a crafting recipe producing it exists. LoadData saves the
 * first matching recipe's cost, which becomes the price for any currency, and Apply adds one copy
 * of the item.
 */
using UnityEngine;
using System.Collections;
using BravelandOnline;
using BravelandOnline.Core;
using LitJson;
using System;
using System.Collections.Generic;
using RalteNex;

public class ComplexBundleItem : ComplexBundleType
{
    public const string TypeId = "item";

    Item _item;
    GameCost? _cost;

    public ComplexBundleItem(){}

    public override string id { get { return _item.className;} }
    public override string title { get { return _item.GetTitle(); } }
    public override bool hasHint { get { return true; } }

    protected override bool LoadData(int offerId, int baseOfferId, JObject obj)
    {
        if(null == obj)
        {
            return false;
        }

        string className = obj.String("id");
        if(string.IsNullOrEmpty(className) || (null == (_item = Item.Find(className))))
        {
            return false;
        }

        // Compared against Player.current at load time, so the same config can load for one player
        // and be rejected for another.
        if(_item.minLevel > Player.current.GetMaxLevel())
        {
            return false;
        }

        int itemSlotIndex = (int)_item.slot;
        // The item's slot enum serves as an index into ItemSlotMap to choose which recipe type to
        // search.
        CraftingRecipeType recipeType = CraftingRecipeItemBase.ItemSlotMap[itemSlotIndex];
        List<CraftingRecipe> recipes = CraftingRecipe.FindFilterSort(recipeType
            , recipe => {
                // Drops recipes that are not item recipes or carry no item; the rest must produce
                // this exact class name.
                CraftingRecipeItemBase recipeItem = recipe as CraftingRecipeItemBase;
                if(null == recipeItem || null == recipeItem.item)
                {
                    return false;
                }
                return (recipeItem.item.className == _item.className);
            }
            , null);

        if(recipes == null || recipes.Count == 0)
        {
            return false;
        }

        // Takes the cost of the first entry in the list that FindFilterSort returns.
        _cost = recipes[0].cost;
        return true;
    }

    public override void WriteData(JObject obj)
    {
        obj["id"] = id;
    }

    public override void SetIcon(PPSprite sprite, FTRuntime.SwfClip clip, Material material)
    {
        UnitSpriteScaler unitScaler = sprite.transform.GetComponent<UnitSpriteScaler>();
        // The scaler is enabled for item icons, unlike the diamond, gold, resource and scroll
        // icons.
        unitScaler.enabled = true;

        sprite.ChangeBundle(_item.iconBundle, _item.GetIconSprite());
    }

    public override IEnumerator Apply(GameCost? cost, ValueRef<bool> flag, int offerId)
    {
        Player.current.AddItem(_item, 1);
        flag.Value = true;
        yield break;
    }

    public override GameCost? GetPreferredCost(GameCurrency currency)
    {
        // Ignores the requested currency and returns the recipe cost saved by LoadData.
        return _cost;
    }

    public override JObject Log()
    {
        JObject logInfo = new JObject(2);
        logInfo.Add("id", id);
        logInfo.Add("amount", 1);
        return logInfo;
    }

    public override void SetHint()
    {
        CommonUI.current.MakeItemInfoPopup(null, _item, 0, true);
    }
}
