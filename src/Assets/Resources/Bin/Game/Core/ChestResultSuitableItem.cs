/*
 * Builds a chest reward of one crafted item of a given recipe type, picked to sit a set number of
 * levels below the player's level. The chosen item drives the icon, the title split one word per
 * line, and Apply, which adds one item. The log entry records the recipe type and an amount of 1.
 * When no usable recipe exists, item stays null and the result is empty.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using PPTech;
using LitJson;

namespace BravelandOnline.Core
{
    public class ChestResultSuitableItem : ChestResult
    {
        public ChestResultSuitableItem(CraftingRecipeType recipeType, int level, List<string> bannedItems)
        {
            type = recipeType;
            List<CraftingRecipe> recipes = CraftingRecipe.FindFilterSort(type,
                a =>
                {
                    CraftingRecipeItemBase recipe = a as CraftingRecipeItemBase;
                    // Drops recipes that are not item recipes, have no item, cost diamonds, are
                    // great, or make a banned item; the rest must match the type and unlock at or
                    // below the player's level.
                    if (recipe == null ||
                        !recipe.item ||
                        recipe.cost.currency == GameCurrency.Diamonds ||
                        recipe.isGreat ||
                        (bannedItems != null && bannedItems.Contains(recipe.item.className))) 
                    {
                        return false;
                    }
                    
                    return recipe.type == type &&
                           Player.current.level >= a.minLevel;
                }, (a, b) => b.minLevel.CompareTo(a.minLevel));
            if (recipes == null || recipes.Count == 0)
            {
                item = null;
                return;
            }

            for (int i = 0; i < recipes.Count; i++)
            {
                // Picks the highest recipe at least level levels below the player: with player
                // level 20 and level 5 the limit is 15, so minLevel values 18, 15 and 10 give the
                // 15 one.
                if (recipes[i].minLevel <= Player.current.level - level)
                {
                    item = ((CraftingRecipeItemBase)recipes[i]).item;
                    return;
                }
            }
            // If no recipe is that far below the player, the highest-level recipe is used.
            item = ((CraftingRecipeItemBase)recipes[0]).item;
        }
        
        public Item item { get; private set; }

        public CraftingRecipeType type { get; private set; }

        #region ChestResult Members

        public override void ConfigureSprite(PPSprite sprite, FTRuntime.SwfClip clip)
        {
            sprite.ChangeBundle(item.iconBundle, item.GetIconSprite(null, -1));
        }

        public override void Apply()
        {
            Player.current.AddItem(item);
        }

        public override JValue GetLog()
        {
            return new JObject(2)
                .Add("type", type.ToString())
                .Add("item", new JObject(2)
                    .Add("id", item.className)
                    .Add("amount", 1));
        }

		public override void ConfigureBottomText(PPTextMesh text)
        {
            text.transform.localScale = new Vector3(0.8f, 0.8f, text.transform.localScale.z);
            // Each space in the item title becomes a line break, and the text is scaled to 0.8 in
            // x and y.
            string title = string.Join("\n", item.GetTitle(null, -1).Split(' '));
            text.text = title;
        }

        public override string GetComment()
        {
			return "+1";
        }

        public override bool isEmpty
        {
            get
            {
                return !item;
            }
        }

        public override bool isAvailable
        {
            get
            {
                // Always offered, whatever the player's level.
                return true;
            }
        }

        public override string GetItemClassName()
        {
            return (item) ? item.className : string.Empty;
        }

        #endregion ChestResult Members
    }
}
