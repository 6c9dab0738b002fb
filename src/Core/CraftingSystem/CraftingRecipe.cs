/*
 * Holds the base type for crafting recipes and the static catalogue that every recipe lookup goes
 * through. EnsurePalette loads all recipe assets from the "Recipes" resources folder once, sorts
 * them by type and then by minimum level, and initializes each one. FillRecipies, FindFilterSort
 * and EnumerateRecipes then binary-search that sorted array for the contiguous block of a given
 * type. CraftRecipe drives a recipe's Craft coroutine, then fires the player's craft event, saves,
 * and runs AfterCraft. ConsumeResourcesCost checks the player's cost and every resource amount
 * before spending anything, and refunds already-spent resources if a later spend fails.
 */
using System.Collections.Generic;
using BravelandOnline;
using BravelandOnline.Core;
using RalteNex;
using UnityEngine;
using UnityEngine.Serialization;
using System.Collections;

namespace BravelandOnline
{
    /// <summary>
    /// Pairs a crafting resource with the quantity a recipe takes from it; ConsumeResourcesCost
    /// reads lists of these.
    /// </summary>
    public struct CraftingResourceCost
    {
        public CraftingResource resource;

        public int amount;

        public CraftingResourceCost(CraftingResource resource, int amount)
        {
            this.resource = resource;
            this.amount = amount;
        }
    }

    public abstract class CraftingRecipe : ScriptableObject
    {
        /// <summary>
        /// Walks the half-open index range [from, to) of the recipe array without allocating; a
        /// default instance has to == 0, so its first MoveNext returns false.
        /// </summary>
        public struct ItemEnumerator
        {
            private CraftingRecipe[] _list;

            private int _from;

            private int _to;

            private int _i;

            /// <summary>
            /// Returns null before the first MoveNext and after the range ends, so callers can stop
            /// on either a false MoveNext or a null current.
            /// </summary>
            public CraftingRecipe current => (_i >= _from && _i < _to) ? _list[_i] : null;

            public ItemEnumerator(CraftingRecipe[] list, int from, int to)
            {
                _list = list;
                _from = from;
                _to = to;
                // Starts one slot before the range so that the first MoveNext lands on the first
                // item.
                _i = _from - 1;
            }

            public bool MoveNext()
            {
                _i++;
                return _i < _to;
            }
        }

        /// <summary>
        /// Sorted by type and then minLevel; the binary searches below rely on this order.
        /// </summary>
        private static CraftingRecipe[] _palette;

        /// <summary>
        /// FormerlySerializedAs keeps values that assets stored under the field name "cost".
        /// </summary>
        [SerializeField]
        [FormerlySerializedAs("cost")]
        public GameCost baseCost;

        public abstract string title { get; }

        public virtual bool spendImmediately => true;

        public virtual bool isGreat => false;

        public virtual int greatness => -1;

        public virtual bool hasHint => false;

        public abstract CraftingRecipeType type { get; }

        public virtual string GetDescription => string.Empty;

        /// <summary>
        /// Subclasses may override this to adjust the price; the base version returns the
        /// serialized baseCost.
        /// </summary>
        public virtual GameCost cost => baseCost;

        public abstract int minLevel { get; }

        public abstract IEnumerator Craft(CraftingSession session);

        /// <summary>
        /// A missing recipe yields nothing, and a Craft or AfterCraft that returns null is skipped
        /// rather than iterated.
        /// </summary>
        public static IEnumerator CraftRecipe(CraftingSession session)
        {
            if (!session.recipe)
            {
                yield break;
            }
            IEnumerator enumerator = session.recipe.Craft(session);
            if (enumerator != null)
            {
                while (enumerator.MoveNext())
                {
                    yield return enumerator.Current;
                }
            }
            // The recipe is passed as an amulet recipe, so listeners receive null for any other
            // recipe kind.
            GlobalSingleton<Player>.current.onItemsCraft.Fire(GlobalSingleton<Player>.current, session.recipe as CraftingRecipeItemAmulet);
            // Saves between Craft and AfterCraft, so the crafted result is persisted before the
            // follow-up step runs.
            GlobalSingleton<Player>.current.Save(false);
            enumerator = session.recipe.AfterCraft(session);
            if (enumerator != null)
            {
                while (enumerator.MoveNext())
                {
                    yield return enumerator.Current;
                }
            }
        }

        /// <summary>
        /// Appends every recipe of the given type to the list in palette order, keeping existing
        /// entries.
        /// </summary>
        public static void FillRecipies(CraftingRecipeType type, List<CraftingRecipe> list)
        {
            CraftingRecipe[] palette = EnsurePalette();
            int first = Utilities.BinarySearchFirst(palette, (int)type, (CraftingRecipe t, int v) => (int)t.type - v);
            if (first < 0)
            {
                return;
            }
            // The end of the block is the first index of the next type value; a negative result is
            // complemented to get the insertion point, which covers the case where no recipe has
            // the next type.
            int end = Utilities.BinarySearchFirst(palette, (int)(type + 1), (CraftingRecipe t, int v) => (int)t.type - v);
            if (end < 0)
            {
                end = ~end;
            }
            int count = end - first;
            if (count <= 0)
            {
                return;
            }
            // Grows capacity once so the loop below does not reallocate.
            if (list.Capacity < list.Count + count)
            {
                list.Capacity = list.Count + count;
            }
            for (; first < end; first++)
            {
                list.Add(palette[first]);
            }
        }

        /// <summary>
        /// Returns a new list. Non-great recipes of the type pass the optional filter and are
        /// sorted. For types in Tables.allowGreatItems, the list is reordered as unlocked recipes,
        /// then great recipes, then recipes whose minLevel is above the player's level.
        /// </summary>
        public static List<CraftingRecipe> FindFilterSort(CraftingRecipeType type, System.Predicate<CraftingRecipe> filter, System.Comparison<CraftingRecipe> sort)
        {
            CraftingRecipe[] palette = EnsurePalette();
            bool allowGreat = System.Array.IndexOf(Tables.allowGreatItems, type) != -1;
            int first = Utilities.BinarySearchFirst(palette, (int)type, (CraftingRecipe t, int v) => (int)t.type - v);
            if (first < 0)
            {
                return new List<CraftingRecipe>();
            }
            int end = Utilities.BinarySearchFirst(palette, (int)(type + 1), (CraftingRecipe t, int v) => (int)t.type - v);
            if (end < 0)
            {
                end = ~end;
            }
            int count = end - first;
            if (count <= 0)
            {
                return new List<CraftingRecipe>();
            }
            List<CraftingRecipe> list;
            if (filter != null)
            {
                list = new List<CraftingRecipe>();
                for (int i = first; i < end; i++)
                {
                    // Great recipes are left out here and, where the type allows them, added
                    // afterwards.
                    if (filter(palette[i]) && !palette[i].isGreat)
                    {
                        list.Add(palette[i]);
                    }
                }
            }
            else
            {
                list = new List<CraftingRecipe>();
                for (int j = first; j < end; j++)
                {
                    if (!palette[j].isGreat)
                    {
                        list.Add(palette[j]);
                    }
                }
            }
            if (sort != null)
            {
                list.Sort(sort);
            }
            if (allowGreat)
            {
                List<CraftingRecipe> greatRecipes = new List<CraftingRecipe>();
                // Scans the whole palette rather than the type's block, so great recipes of any
                // type and outside the filter are included.
                foreach (CraftingRecipe craftingRecipe in palette)
                {
                    if (craftingRecipe.isGreat)
                    {
                        greatRecipes.Add(craftingRecipe);
                    }
                }
                if (sort != null)
                {
                    // Orders by minLevel and then by greatness; for example, levels 5 and 5 with
                    // greatness 2 and 1 put the greatness-1 recipe first.
                    greatRecipes.Sort((CraftingRecipe a, CraftingRecipe b) => Utilities.IfZero(a.minLevel - b.minLevel, a.greatness - b.greatness));
                }
                // Copies the locked recipes before removing them, so they keep their sorted order
                // at the end of the list.
                List<CraftingRecipe> lockedRecipes = list.FindAll((CraftingRecipe el) => el.minLevel > GlobalSingleton<Player>.current.level);
                list.RemoveAll((CraftingRecipe el) => el.minLevel > GlobalSingleton<Player>.current.level);
                list.AddRange(greatRecipes);
                list.AddRange(lockedRecipes);
            }
            return list;
        }

        public static ItemEnumerator EnumerateRecipes(CraftingRecipeType type)
        {
            CraftingRecipe[] palette = EnsurePalette();
            int first = Utilities.BinarySearchFirst(palette, (int)type, (CraftingRecipe t, int v) => (int)t.type - v);
            if (first < 0)
            {
                return default(ItemEnumerator);
            }
            int end = Utilities.BinarySearchFirst(palette, (int)(type + 1), (CraftingRecipe t, int v) => (int)t.type - v);
            if (end < 0)
            {
                end = ~end;
            }
            int count = end - first;
            if (count <= 0)
            {
                return default(ItemEnumerator);
            }
            return new ItemEnumerator(palette, first, end);
        }

        /// <summary>
        /// Loads lazily on first use, and later calls return the cached array.
        /// </summary>
        private static CraftingRecipe[] EnsurePalette()
        {
            if (_palette != null)
            {
                return _palette;
            }
            _palette = Resources.LoadAll<CraftingRecipe>("Recipes");
            System.Array.Sort(_palette, (CraftingRecipe a, CraftingRecipe b) => Utilities.IfZero((int)a.type - (int)b.type, a.minLevel - b.minLevel));
            for (int i = 0; i < _palette.Length; i++)
            {
                // Initialize runs once per recipe asset, right after sorting.
                _palette[i].Initialize();
            }
            return _palette;
        }

        /// <summary>
        /// Multiplies the icon's scale by the sprite's startScale, so a scale of 1 keeps the
        /// sprite's original size.
        /// </summary>
        public virtual void ConfigureLargeSprite(PPSprite sprite)
        {
            GetLargeIcon(out PPSpriteBundle bundle, out string spriteName, out float scale);
            sprite.ChangeBundle(bundle, spriteName);
            sprite.scale = scale * sprite.startScale;
        }

        public void ConfigureSmallSprite(PPSprite sprite)
        {
            GetSmallIcon(out PPSpriteBundle bundle, out string spriteName, out float scale);
            sprite.ChangeBundle(bundle, spriteName);
            sprite.scale = scale * sprite.startScale;
        }

        public virtual IEnumerator AfterCraft(CraftingSession session)
        {
            return null;
        }

        protected virtual void Initialize()
        {
        }

        public virtual void GetLargeIcon(out PPSpriteBundle bundle, out string sprite, out float scale)
        {
            bundle = null;
            sprite = null;
            scale = 1f;
        }

        public virtual void GetSmallIcon(out PPSpriteBundle bundle, out string sprite, out float scale)
        {
            bundle = null;
            sprite = null;
            scale = 1f;
        }

        public virtual void ShowHint()
        {
        }

        public virtual void SetDescription(PPTextMesh description)
        {
            description.transform.gameObject.SetActive(value: false);
        }

        public virtual void SetDescriptionEffect(PPTextMesh description)
        {
            description.transform.gameObject.SetActive(value: false);
            // Shows the red "unavailable" text only while the player's level is below minLevel;
            // otherwise the description stays hidden.
            if (GlobalSingleton<Player>.current.level < minLevel)
            {
                description.transform.gameObject.SetActive(value: true);
                description.textMesh.characterSize = 10f;
                description.transform.localPosition += new Vector3(0f, 7f, 0f);
                description.color = new Color32(191, 30, 19, byte.MaxValue);
                description.text = string.Format(Localization.GetMessage("CraftingRecipe.Unavailable"), minLevel);
            }
        }

        /// <summary>
        /// Succeeds only when the player can pay recipe.cost and every listed resource has enough
        /// available.
        /// </summary>
        public static bool ConsumeResourcesCost(CraftingRecipe recipe, List<CraftingResourceCost> cost)
        {
            if (!GlobalSingleton<Player>.current.Check(recipe.cost))
            {
                return false;
            }
            int i;
            // Checks all resources before spending any of them, so a shortfall leaves nothing
            // spent.
            for (i = 0; i < cost.Count; i++)
            {
                CraftingResourceCost craftingResourceCost = cost[i];
                if (craftingResourceCost.resource.GetAvailableAmount() < craftingResourceCost.amount)
                {
                    return false;
                }
            }
            bool failed = false;
            // Stops at the first failed spend; i then holds the failing index.
            for (i = 0; i < cost.Count; i++)
            {
                CraftingResourceCost craftingResourceCost = cost[i];
                if (!craftingResourceCost.resource.Spend(craftingResourceCost.amount))
                {
                    failed = true;
                    break;
                }
            }
            if (!failed)
            {
                failed = !GlobalSingleton<Player>.current.Spend(recipe.cost, "Item", recipe.name);
            }
            if (failed)
            {
                // Steps back past the failed index and refunds in reverse. If the third of three
                // resources fails, i is 2 and indices 1 and 0 are refunded; if the player's Spend
                // fails, i is Count and all resources are refunded.
                i--;
                for (; i >= 0; i--)
                {
                    cost[i].resource.Add(cost[i].amount);
                }
                return false;
            }
            return true;
        }

        public virtual void SetTitleColor(PPTextMesh title, Color diamondColor)
        {
            // Recolours the title only for diamond-priced recipes; any other currency leaves the
            // title colour unchanged.
            if (cost.currency == GameCurrency.Diamonds)
            {
                title.color = diamondColor;
            }
        }

        public virtual void FillResourcesCost(ICraftingCostContainer costContainer)
        {
        }

        public virtual int GetProductAmount()
        {
            return 0;
        }

        public virtual bool hasCooldown => false;

        public virtual bool AvailableCraft()
        {
            return true;
        }

        public virtual float SecondsToCraft()
        {
            return 0f;
        }
    }
}
