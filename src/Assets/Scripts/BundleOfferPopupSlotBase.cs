/*
 * Turns one JSON entry of a bundle offer into the visuals of a single popup slot. Configure reads
 * the entry's "type" field, looks up the game data the entry names, and picks which display hooks
 * to call. Amount and description text go to the abstract SetAmount and SetDescription that
 * subclasses implement. Image, creature icon, animation clip and help button go through
 * overridable defaults that act on the serialized fields. The help button and the clip holder are
 * switched on only when a branch calls SetHelp or SetClip, so the slot's initial scene state
 * decides what shows otherwise. For most types, an entry whose creature, item or table row cannot
 * be found makes no display calls at all.
 */
using System;
using System.Collections.Generic;
using FTRuntime;
using LitJson;
using BravelandOnline.Core;
using RalteNex;
using UnityEngine;
using Object = UnityEngine.Object;

namespace BravelandOnline
{
    /// <summary>
    /// Включает информацию об одном элементе в пакетном предложении.
    /// </summary>
    public abstract class BundleOfferPopupSlotBase : MonoBehaviour
    {
        public PPOpacityController opacityController;
        /// <summary>
        /// Sprite redrawn by SetImage and SetCreature. Branches pass sprite names, optional offsets
        /// and bundles into it.
        /// </summary>
        public PPSprite image;
        /// <summary>
        /// Animation player used only by the skin branch. Its parent object is activated in
        /// SetClip.
        /// </summary>
        public FTRuntime.SwfClip clip;
        /// <summary>
        /// Help button that becomes visible once SetHelp gives it a tap handler.
        /// </summary>
        public PPButtonBase helpButton;

        /// <summary>
        /// offerId is used only by the suitableItem branch, which forwards it to GetSuitableItem.
        /// Each case reads its own fields from data, and unknown type strings land in the default
        /// fallback.
        /// </summary>
        public void Configure(int offerId, JValue data)
        {
            var type = data.String("type");
            switch (type)
            {
                case "diamonds":
                    SetImage("diamond");
                    // Negative amounts are clamped, so an amount of -5 is shown as "0". The gold
                    // branch does the same.
                    SetAmount(Mathf.Max(0, data.Int("amount")).ToString(), CommonUI.current.diamondsColor);
                    break;
                case "gold":
                    SetImage("coin");
                    SetAmount(Mathf.Max(0, data.Int("amount")).ToString(), CommonUI.current.goldColor);
                    break;
                case "chest":
                    // The chest itemId selects sprite, offset and a rarity-colored label. An
                    // unrecognised id falls back to the plain "chest" sprite with a light label.
                    switch (data.String("itemId"))
                    {
                        case "normal":
                            SetImage("chest2", new Vector2(-10, -17));
                            SetDescription(Localization.GetMessage("BundleOfferPopupSlot.Common"), CommonUI.current.uiLightColor);
                            break;
                        case "premium_small":
                            SetImage("chest3", new Vector2(-7, -6));
                            SetDescription(
                                Localization.GetMessage("BundleOfferPopupSlot.Rare"),
                                CommonUI.current.rareColor
                            );
                            break;
                        case "premium":
                            SetImage("chest4", new Vector2(-2, -6));
                            SetDescription(
                                Localization.GetMessage("BundleOfferPopupSlot.Elite"),
                                CommonUI.current.eliteColor
                            );
                            break;
                        case "legend":
                            // Unlike the other chest sprites, this one is taken from the "Offers"
                            // bundle instead of the image's current bundle.
                            SetImage("chest_legendary", new Vector2(0, -3), PPSpriteBundle.Load("Offers"));
                            SetDescription(
                                Localization.GetMessage("BundleOfferPopupSlot.Creature"),
                                CommonUI.current.legendaryColor
                            );
                            // Among the chest variants, only the legendary chest gets a help
                            // button.
                            SetHelp(b => AlertPopup.Create(Localization.GetMessage("BundleOfferPopupSlot.RandomLegendaryCreatureChest")));
                            break;
                        default:
                            SetImage("chest");
                            SetDescription(Localization.GetMessage("BundleOfferPopupSlot.Differ"), CommonUI.current.uiLightColor);
                            break;
                    }
                    break;
                case "creature":
                    {
                        var id = data.String("itemId");
                        var creature = CreatureMetadata.Find(id);

                        // The creature must exist and pass the player availability check,
                        // otherwise the slot is left untouched.
                        if (creature && creature.CheckAvailableForPlayer())
                        {
                            SetCreature(creature);
                            SetAmount(Mathf.Max(0, data.Int("amount")).ToString(),
                                CommonUI.current.GetRarenessColor(creature.rareness)
                            );
                            SetHelp(b => CommonUI.current.MakeUnitInfoPopup(creature));
                        }

                        break;
                    }
                case "creaturePlayer":
                    {
                        int amount;
                        var obj = data.Object();
                        // The lookup receives the whole JSON object and returns the amount through
                        // the out parameter. That amount is shown without clamping.
                        var creaturePlayer = Tables.GetPlayerCreatureBundleSlot(out amount, obj);

                        if (creaturePlayer != null)
                        {
                            SetCreature(creaturePlayer);
                            SetAmount(amount.ToString(),
                                CommonUI.current.GetRarenessColor(creaturePlayer.rareness)
                            );
                            SetHelp(b => CommonUI.current.MakeUnitInfoPopup(creaturePlayer));
                        }

                        break;
                    }
                case "blessing":
                    {
                        // The raw amount is converted into days: day ×1, week ×7, month ×30, each
                        // with a minimum of 1. For example, week with amount 2 gives 14, and week
                        // with amount 0 gives 7. Any other itemId shows 1 day.
                        var amount = data.Int("amount");

                        switch (data.String("itemId"))
                        {
                            case "day":
                                amount = Mathf.Max(1, amount);
                                break;
                            case "week":
                                amount = Mathf.Max(1, amount)*7;
                                break;
                            case "month":
                                amount = Mathf.Max(1, amount)*30;
                                break;
                            default:
                                amount = 1;
                                break;
                        }

                        SetImage("premium_bottle", new Vector2(0, -3), PPSpriteBundle.Load("Offers"));
                        // The number is followed by the day noun that PPText.Decline picks from
                        // three localized forms (singular, genitive, plural) according to amount.
                        SetAmount(
                            $"{amount} {PPText.Decline(amount, Localization.GetMessage("Common.Day"), Localization.GetMessage("Common.DayGenitive"), Localization.GetMessage("Common.DayPlural"))}"
                        );
                        break;
                    }
                case "skin":
                    {
                        // Skins are looked up in the "battle" set. A missing skin still activates
                        // the clip holder with a null clip and still sets the description.
                        var skin = Skin.Find("battle", data.String("itemId"));

                        SetClip(skin ? skin.idleAnimation : null);
                        SetDescription(Localization.GetMessage("BundleOfferPopupSlot.Skin"));
                        break;
                    }
                case "chestResources":
                    var chestTypeId = data.String("itemId");
                    Tables.ChestResourcesType chestType = null;

                    // Linear search by id; the first matching row wins.
                    for (var i = 0; i < Tables.ChestResourcesTypes.Length; i++)
                        if (Tables.ChestResourcesTypes[i].id == chestTypeId)
                        {
                            chestType = Tables.ChestResourcesTypes[i];
                            break;
                        }

                    if (chestType == null)
                        break;
                    var spriteBundle = chestType.GetSpriteBundle();
                    var iconSprite = chestType.GetIconSprite();

                    // A null offset keeps whatever offset the image already had.
                    SetImage(iconSprite, null, spriteBundle);
                    // The slot shows the title passed through Wrap(10), while the help popup below
                    // receives the unwrapped title.
                    SetDescription(chestType.GetTitle().Wrap(10));
                    SetHelp(
                        b =>
                            CommonUI.current.MakeInfoPopup(
                                chestType.GetTitle(), string.Format(Localization.GetMessage("BundleOfferPopupSlot.RandomResources"), chestType.countSlots),
                                chestType.GetSpriteBundle(), chestType.GetIconSprite(), string.Empty
                            )
                   );
                    break;
                case "chestRandom":
                    {
                        var chestRandomTypeId = data.String("itemId");
                        // KeyValuePair is a struct and cannot be null, so the separate found flag
                        // records whether the search matched.
                        KeyValuePair<string, int> chest = new KeyValuePair<string, int>();
                        var found = false;

                        for (var i = 0; i < BravelandOnline.Core.ChestRandom.ChestTypes.Length; i++)
                        {
                            var c = BravelandOnline.Core.ChestRandom.ChestTypes[i];

                            if (c.Key == chestRandomTypeId)
                            {
                                chest = c;
                                found = true;
                                break;
                            }
                        }

                        if (!found)
                            break;

                        var chestRandomSpriteBundle = BravelandOnline.Core.ChestRandom.GetSpriteBundle();
                        var chestRandomIconSprite = BravelandOnline.Core.ChestRandom.GetIconSprite(chest.Key);

                        SetImage(chestRandomIconSprite, null, chestRandomSpriteBundle);
                        // This is the only call that passes a nonzero value for the hack parameter
                        // of SetDescription.
                        SetDescription(Localization.GetMessage("BundleOfferPopupSlot.ChestRandom").Wrap(10), null, 1);
                        SetHelp(
                            b =>
                                CommonUI.current.MakeInfoPopup(
                                    BravelandOnline.Core.ChestRandom.GetTitle(chest), string.Format(Localization.GetMessage("BundleOfferPopupSlot.RandomReward"), chest.Value),
                                    BravelandOnline.Core.ChestRandom.GetSpriteBundle(), BravelandOnline.Core.ChestRandom.GetIconSprite(chest.Key), string.Empty
                                )
                       );
                        break;
                    }
                case "scroll":
                    {
                        var itemId = data.String("itemId");
                        // scroll_free maps to "scroll" and scroll_normal to "book". Any other id,
                        // not only a premium one, maps to "book_triple" and, below, to the premium
                        // scroll adjective.
                        var spriteName = itemId == "scroll_free" ? "scroll" : itemId == "scroll_normal" ? "book" : "book_triple";
                        var player = Player.current;

                        SetImage(spriteName, null, PPSpriteBundle.Load("SpellsPopup"));
                        SetDescription(
                            (itemId == "scroll_free"
                                ? Localization.GetMessage("BundleOfferPopupSlot.Spell")
                                : itemId == "scroll_normal" ? player.scrollNormal.GetAdjective() : player.scrollPremium.GetAdjective()
                            ).Wrap(9)
                        );
                        SetHelp(
                            b =>
                            {
                                var formatString = Localization.GetMessage("ComplexBundleScroll.SpellRandomSet");
                                // The spell count follows the same three-way mapping: 1, 2, or 5
                                // for any other id.
                                var spellsCount = itemId == "scroll_free" ? 1 : itemId == "scroll_normal" ? 2 : 5;

                                AlertPopup.Create(string.Format(formatString, spellsCount));
                            });
                        break;
                    }
                case "item":
                    {
                        var itemId = data.String("itemId");
                        var item = Item.Find(itemId);

                        if (item)
                        {
                            // The recipe's currency picks the label. No recipe gives a gray
                            // "Unknown", a diamond recipe gives the premium label in diamond
                            // color, and anything else gives the common label in the default
                            // color.
                            var itemRecipe = CraftingRecipeItemBase.FindRecipe(item);

                            if (!itemRecipe)
                                SetDescription(Localization.GetMessage("BundleOfferPopupSlot.Unknown"), CommonUI.current.uiLightGrayColor);
                            else if (itemRecipe.cost.currency == GameCurrency.Diamonds)
                                SetDescription(Localization.GetMessage("BundleOfferPopupSlot.PremiumItem"), CommonUI.current.diamondsColor);
                            else
                                SetDescription(Localization.GetMessage("BundleOfferPopupSlot.CommonItem"));

                            SetImage(item.iconSprite, new Vector2(0, -3), item.iconBundle);
                            SetHelp(b => CommonUI.current.MakeItemInfoPopup(null, item, 0, true));
                        }

                        break;
                    }
                case "itemAmulet":
                    {
                        var itemId = data.String("itemId");
                        var item = Item.Find(itemId) as ItemAmulet;

                        if (item)
                        {
                            // The level is clamped to a valid index into allAmuletKind. For
                            // example, with 5 kinds a level of 7 becomes 4 and -1 becomes 0.
                            var level = Mathf.Clamp(data.Int("itemLevel"), 0, Tables.allAmuletKind.Length - 1);

                            SetAmount(Mathf.Max(1, data.Int("amount")).ToString());
                            SetImage(item.GetIconSprite(null, level), new Vector2(0, -3), item.iconBundle);
                            SetHelp(
                                b => CommonUI.current.MakeItemAccessoryInfoPopup(null, item, level));
                        }

                        break;
                    }
                case "resource":
                    {
                        var itemId = data.String("itemId");


                        // A negative index means no resource with this id, and nothing is
                        // displayed.
                        var index = Tables.FindItemResourceIndex(itemId);

                        if (index >= 0)
                        {
                            SetAmount(Mathf.Max(1, data.Int("amount")).ToString());
                            SetImage(Tables.ItemResources[index].Icon, null, PPSpriteBundle.Load("ItemResources"));
                        }

                        break;
                    }
                case "suitableItem":
                    {
                        string recipeTypeString = data.String("itemId");
                        int itemLevel = data.Int("itemLevel");
                        bool commonOnle = data.Bool("commonOnly");
                        CraftingRecipeType recipeType;

                        try
                        {
                            // Enum.Parse throws ArgumentException for a name that is not a
                            // CraftingRecipeType member. The catch returns from Configure with
                            // nothing displayed for this slot.
                            recipeType = (CraftingRecipeType)Enum.Parse(typeof(CraftingRecipeType), recipeTypeString);
                        }
                        catch (ArgumentException)
                        {
                            return;
                        }
                        GameCost? gameCost;
                        CraftingRecipeItemBase recipeItem;
                        Item item;
                        // Returns whether a match was found, along with the recipe and its cost
                        // through out parameters. The offer id, 0 and the commonOnly flag shape
                        // the choice.
                        var found = ComplexBundleSuitableItem.GetSuitableItem(out recipeItem, out gameCost, recipeType, itemLevel, offerId, 0, commonOnle);

                        if (!found)    
                            break;
                        else
                        {
                            // A found result with a null recipe still yields a null item, which
                            // skips all display below.
                            item = recipeItem == null ? null : recipeItem.item;
                        }
                        
                        if (item)
                        {
                            SetImage(item.iconSprite, new Vector2(0, -3), item.iconBundle);
                            // Here the label comes from the returned cost, not from the recipe,
                            // but follows the same three cases as the item branch.
                            if (gameCost == null)
                                SetDescription(Localization.GetMessage("BundleOfferPopupSlot.Unknown"), CommonUI.current.uiLightGrayColor);
                            else if (gameCost.Value.currency == GameCurrency.Diamonds)
                                SetDescription(Localization.GetMessage("BundleOfferPopupSlot.PremiumItem"), CommonUI.current.diamondsColor);
                            else
                                SetDescription(Localization.GetMessage("BundleOfferPopupSlot.CommonItem"));
                            SetHelp(b => CommonUI.current.MakeItemInfoPopup(null, item, 0, true));
                        }

                        break;
                    }
                case "spell":
                {
                    var itemId = data.String("itemId");
                    var item = Spell.Find(itemId);
                    
                    if (item)
                    {
                        Color? color = null;

                        // Tier 2 is colored rare and tier 3 elite. Any other tier keeps a null
                        // color, so the description uses its default color.
                        switch (item.tier)
                        {
                            case 2: color = CommonUI.current.rareColor; break;
                            case 3: color = CommonUI.current.eliteColor; break;
                        }

                        SetAmount(Mathf.Max(1, data.Int("amount")).ToString());
                        // RarenessLabels is indexed by tier - 1, so tier 1 reads index 0. The
                        // localized label is lowercased before display.
                        SetDescription(Localization.GetMessage(CreatureMetadata.RarenessLabels[item.tier - 1]).IfEmpty(string.Empty).ToLowerInvariant(), color);
                        SetImage(item.iconSprite, new Vector2(0, -3), item.iconSpriteBundle);
                        // The description is built when the button is tapped, using the player's
                        // level at that moment. The required-level line is always formatted with
                        // 1.
                        SetHelp(b => CommonUI.current.MakeSpellInfoPopup(item.title, item.GetDescription(0, Player.current.level), item.iconSpriteBundle, item.iconSprite,
                            string.Format(Localization.GetMessage("Hero.LevelRequired"), 1), item.runeCost));
                    }

                    break;
                }
                default:
                    // Fallback for unrecognised entry types: a generic sprite and a gray "Unknown"
                    // label.
                    SetImage("galka");
                    SetDescription(Localization.GetMessage("BundleOfferPopupSlot.Unknown"), CommonUI.current.uiLightGrayColor);
                    break;
            }
        }

        /// <summary>
        /// Implemented per slot layout. Color is null when the caller wants the layout's default
        /// color.
        /// </summary>
        public abstract void SetAmount(string value, Color? color = null);

        /// <summary>
        /// The int parameter is passed through to subclasses unchanged. The chestRandom branch is
        /// the only caller that sets it to 1.
        /// </summary>
        public abstract void SetDescription(string value, Color? color = null, int hack = 0);

        /// <summary>
        /// With a bundle, both bundle and sprite are switched. Without one, the sprite name is
        /// played from the image's current bundle. The offset is written only when supplied, so a
        /// null offset keeps the previous value.
        /// </summary>
        public virtual void SetImage(string image, Vector2? offset = null, PPSpriteBundle bundle = null)
        {
            if (bundle != null)
                this.image.ChangeBundle(bundle, image);
            else
                this.image.Play(image);

            if (offset != null) 
                this.image.offset = offset.Value;
        }
        
        /// <summary>
        /// Moves the image 56 units down along its own axes, shows the creature's icon from its
        /// bundle, and enables the UnitSpriteScaler that GetComponent expects on the image object.
        /// The move is applied on every call.
        /// </summary>
        public virtual void SetCreature(CreatureMetadata creature)
        {
            image.transform.Translate(new Vector3(0, -56), Space.Self);
            image.ChangeBundle(creature.iconSpriteBundle, creature.iconSprite);
            image.GetComponent<UnitSpriteScaler>().enabled = true;
        }

        /// <summary>
        /// Activates the clip's parent object and assigns the asset, which may be null when the
        /// skin branch found no skin.
        /// </summary>
        public virtual void SetClip(SwfClipAsset swfClipAsset)
        {
            clip.transform.parent.gameObject.SetActive(true);
            clip.clip = swfClipAsset;
        }

        /// <summary>
        /// Shows the help button and replaces any previous tap handler with this callback.
        /// </summary>
        public virtual void SetHelp(Action<PPButtonBase> callback)
        {
            helpButton.gameObject.SetActive(true);
            helpButton.Tap = callback;
        }
    }
}
