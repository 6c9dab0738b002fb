/*
 * Reads, checks, writes and shows a time-limited bundle offer whose rewards are a JSON array of
 * typed items. ReadRequest reads the server response's "data" object and ReadJson reads cached
 * JSON. Both run the base reader first, then ReadData, and then reject an empty product. ReadData
 * maps the theme and display strings to enums, reads displayValue, items and icon, and fails when
 * FilterItems rejects the item list. WriteJson writes the same keys in the string forms ReadData
 * accepts. CreateSlot and Present build the bar slot and the popup from the parsed fields.
 */
using System;
using BravelandOnline.Core;
using FTRuntime;
using LitJson;
using RalteNex;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace BravelandOnline.Core
{
    public sealed class BundleOffer : TimeOffer
    {
        public const string TypeId = "bundle";

        /// <summary>
        /// Values of an item's "type" key that FilterItems accepts; an item whose type matches none
        /// of these fails the filter.
        /// </summary>
        public const string BundleTypeDiamonds = "diamonds";
        public const string BundleTypeGold = "gold";
        public const string BundleTypeChest = "chest";
        public const string BundleTypeCreature = "creature";
        public const string BundleTypeCreaturePlayer = "creaturePlayer";
        public const string BundleTypeBlessing = "blessing";
        public const string BundleTypeSkin = "skin";
        public const string BundleTypeChestResources = "chestResources";
        public const string BundleTypeChestRandom = "chestRandom";
        public const string BundleTypeScroll = "scroll";
        public const string BundleTypeItem = "item";
        public const string BundleTypeItemResource = "resource";
        public const string BundleTypeItemAmulet = "itemAmulet";
        public const string BundleTypeSpell = "spell";
        public const string BundleTypeSuitableItem = "suitableItem";

        /// <summary>
        /// Raw item array as received, kept after filtering and written back unchanged by
        /// WriteJson.
        /// </summary>
        public JArray items { get; private set; }
        public BundleOfferTheme theme { get; private set; }
        public string icon { get; private set; }

        public BundleOfferDisplay display { get; private set; }
        /// <summary>
        /// ReadData sets display back to Default when this is zero or negative, and WriteJson
        /// writes it only when positive.
        /// </summary>
        public float displayValue { get; private set; }

        public override bool ReadRequest(ref OfferInfoCache info, RemoteRequestSecure request)
        {
            if (!base.ReadRequest(ref info, request))
                return false;

            var data = request.result.Object("data");
            if (!ReadData(data))
                return false;

            // Even when the bundle data parsed, an offer with no product string is refused.
            if (string.IsNullOrEmpty(product))
                return false;

            return true;
        }

        public override bool ReadJson(JObject obj, DateTime baseTimestampUtc)
        {
            if (!base.ReadJson(obj, baseTimestampUtc))
                return false;

            if (!ReadData(obj))
                return false;

            if (string.IsNullOrEmpty(product))
                return false;

            return true;
        }

        public override void WriteJson(JObject obj)
        {
            base.WriteJson(obj);

            // Default has no case, so no "theme" key is written, and ReadData turns the missing
            // key back into Default.
            switch (theme)
            {
                case BundleOfferTheme.Holiday:
                    obj["theme"] = "holiday";
                    break;
                case BundleOfferTheme.Christmas:
                    obj["theme"] = "christmas";
                    break;
                case BundleOfferTheme.NewYear:
                    obj["theme"] = "newyear";
                    break;
                case BundleOfferTheme.Halloween:
                    obj["theme"] = "halloween";
                    break;
                case BundleOfferTheme.King:
                    obj["theme"] = "king";
                    break;
                case BundleOfferTheme.League:
                    obj["theme"] = "league";
                    break;
            }

            // As with theme, Default writes no key, and ReadData maps its absence back to Default.
            switch (display)
            {
                case BundleOfferDisplay.Times:
                    obj["display"] = "times";
                    break;
                case BundleOfferDisplay.Percent:
                    obj["display"] = "percent";
                    break;
            }

            if (displayValue > 0)
                obj["displayValue"] = displayValue;


            // Items and icon are optional keys; a null array or blank icon leaves them out.
            if (items != null)
                obj["items"] = items;

            if (!PPText.IsNullOrWhiteSpace(icon))
                obj["icon"] = icon;
        }

        public override OfferBarSlot CreateSlot()
        {
            // The icon is tried in order: first played directly as an animation name, then passed
            // to OfferBarSlot.TryConfigureIcon, and finally the "chest" animation is used.
            var prefab = Resources.Load<OfferBarSlot>("Prefabs/Offers/DefaultSlot");
            var slot = UnityEngine.Object.Instantiate(prefab);
            if (!string.IsNullOrEmpty(icon) && slot.icon.TryPlay(icon))
                return slot;

            if (!OfferBarSlot.TryConfigureIcon(slot.icon, icon))
                slot.icon.Play(BundleTypeChest);
            return slot;
        }

        /// <summary>
        /// Returns true only when every item is recognized. Each branch continues on a valid item,
        /// and anything that falls through reaches the return false after the chain, so one bad
        /// entry rejects the whole bundle. A null or empty array passes. Example:
        /// [{type:"gold"},{type:"unknown"}] continues past gold, then returns false on the second
        /// entry.
        /// </summary>
        public static bool FilterItems(int offerId, JArray source)
        {
            if (source == null)
                return true;

            for (int i = 0; i < source.Count; i++)
            {
                var item = source[i];
                var type = item.String("type");
                var itemId = item.String("itemId");
                // Gold, diamonds and creaturePlayer are accepted without looking at itemId.
                if (type == BundleTypeGold || type == BundleTypeDiamonds)
                {
                    continue;
                }
                else if (type == BundleTypeCreaturePlayer)
                {
                    continue;
                }
                else if (type == BundleTypeChest)
                {
                    if (Array.IndexOf(Parcel.ChestTypes, itemId) >= 0)
                        continue;
                }
                else if (type == BundleTypeBlessing)
                {
                    // A blessing also needs a positive amount; a missing amount counts as 1.
                    if (Array.IndexOf(Parcel.BlessingTypes, itemId) >= 0 && item.Int("amount", 1) > 0)
                        continue;
                }
                else if (type == BundleTypeSkin)
                {
                    var skin = SkinMetadata.Find(itemId);
                    if (skin)
                        continue;
                }
                else if (type == BundleTypeCreature)
                {
                    var creatureMeta = CreatureMetadata.Find(itemId);
                    // A creature must exist in metadata and also be available for the current
                    // player.
                    if (creatureMeta && creatureMeta.CheckAvailableForPlayer())
                        continue;
                }
                else if (type == BundleTypeChestResources)
                {
                    bool find = false;
                    // Linear search of the table by id; it keeps scanning after a match, but the
                    // result is the same.
                    for (int jj = 0; jj < Tables.ChestResourcesTypes.Length; jj++)
                    {
                        if (Tables.ChestResourcesTypes[jj].id == itemId)
                            find = true;
                    }
                    if (find)
                        continue;
                }
                else if (type == BundleTypeChestRandom)
                {
                    bool find = false;
                    for (int jj = 0; jj < ChestRandom.ChestTypes.Length; jj++)
                    {
                        if (ChestRandom.ChestTypes[jj].Key == itemId)
                            find = true;
                    }
                    if (find)
                        continue;
                }
                else if (type == BundleTypeScroll)
                {
                    if (itemId == "scroll_free" || itemId == "scroll_normal" || itemId == "scroll_premium")
                        continue;
                }
                else if (type == BundleTypeItem)
                {
                    if (string.IsNullOrEmpty(itemId) == false)
                    {
                        var itemMetadata = Item.Find(itemId);
                        if (itemMetadata)
                            continue;
                    }
                }
                else if (type == BundleTypeItemResource)
                {
                    if (string.IsNullOrEmpty(itemId) == false)
                    {
                        var res = Tables.FindItemResourceIndex(itemId);
                        if (res >= 0)
                            continue;
                    }
                }
                else if (type == BundleTypeItemAmulet)
                {
                    if (string.IsNullOrEmpty(itemId) == false)
                    {
                        var c = Item.Find(itemId) as ItemAmulet;
                        if (c)
                            continue;
                    }
                }
                else if (type == BundleTypeSpell)
                {
                    if (string.IsNullOrEmpty(itemId) == false)
                    {
                        var spell = Spell.Find(itemId);
                        if (spell)
                            continue;
                    }
                }
                else if (type == BundleTypeSuitableItem)
                {
                    var suitableItemId = item.String("itemId");
                    var itemLevel = item.Int("itemLevel");
                    var commonOnly = item.Bool("commonOnly");
                    // A suitable item with no itemId returns false at once instead of falling
                    // through.
                    if (string.IsNullOrEmpty(suitableItemId))
                        return false;

                    CraftingRecipeType type2;
                    try
                    {
                        // An itemId that is not a CraftingRecipeType name makes Enum.Parse throw
                        // ArgumentException, which is treated as a rejection.
                        type2 = (CraftingRecipeType)Enum.Parse(typeof(CraftingRecipeType), suitableItemId);
                    }
                    catch (ArgumentException)
                    {
                        return false;
                    }

                    CraftingRecipeItemBase resultItem;
                    GameCost? preferredCost;
                    // Only success matters here: the chosen item and cost are discarded, and the
                    // lookup uses the offer id, the item level and the commonOnly flag.
                    if (!ComplexBundleSuitableItem.GetSuitableItem(out resultItem, out preferredCost, type2, itemLevel, offerId, 0, commonOnly))
                        return false;
                    else
                        continue;
                }

                // Reached by an unknown type, or by a known type whose check did not continue.
                return false;
            }

            return true;
        }

        /// <summary>
        /// Theme and display are reset to Default before each switch, so a missing or unrecognized
        /// string yields Default rather than the value from an earlier read.
        /// </summary>
        private bool ReadData(JObject data)
        {
            if (data == null)
                return false;

            theme = BundleOfferTheme.Default;
            switch (data.String("theme"))
            {
                case "holiday":
                    theme = BundleOfferTheme.Holiday;
                    break;
                case "christmas":
                    theme = BundleOfferTheme.Christmas;
                    break;
                case "newyear":
                    theme = BundleOfferTheme.NewYear;
                    break;
                case "halloween":
                    theme = BundleOfferTheme.Halloween;
                    break;
                case "king":
                    theme = BundleOfferTheme.King;
                    break;
                case "league":
                    theme = BundleOfferTheme.League;
                    break;
            }

            display = BundleOfferDisplay.Default;
            switch (data.String("display"))
            {
                case "times":
                    display = BundleOfferDisplay.Times;
                    break;
                case "percent":
                    display = BundleOfferDisplay.Percent;
                    break;
            }

            // Example: display "percent" with displayValue 0 ends as Default.
            displayValue = data.Float("displayValue");
            if (displayValue <= 0)
                display = BundleOfferDisplay.Default;

            items = data.Array("items");
            // Filtering needs the offer id held by the base class; both callers run the base
            // reader before ReadData. On failure the items field has already been replaced.
            if (!FilterItems(id, items))
                return false;

            icon = data.String("icon");

            return true;
        }

        public override void Present()
        {
            base.Present();

            // The cast requires the loaded prefab's Popup to be a BundleOfferPopup.
            var popup =
                (BundleOfferPopup)
                    Popup.Spawn(Resources.Load<Popup>("Prefabs/Offers/BundleOfferPopup"));

            popup.Configure(this);
        }
    }
}
